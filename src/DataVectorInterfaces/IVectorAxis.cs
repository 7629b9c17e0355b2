namespace DataVectorInterfaces
{
   /// <summary>
   /// One axis of a data vector: either implicit, running evenly from First to Last over
   /// NumElements points, or holding its own values.
   /// </summary>
   public interface IVectorAxis
   {
      /// <summary>True when the axis holds no values of its own but runs from First to Last.</summary>
      bool ImplicitData { get; set; }

      double First { get; set; }

      double Last { get; set; }

      /// <summary>The unit code, one of DataVectorResources.AxisTypes.</summary>
      int AxisUnit { get; set; }

      string AxisUnitTextLong { get; set; }

      int NumElements { get; set; }

      /// <summary>Keeps the values and sets NumElements to their count.</summary>
      void SetData(double[] data);

      /// <summary>Hands back the values that SetData kept.</summary>
      double[] GetData();
   }
}
