using DataVectorInterfaces;

namespace DataContainers
{
   /// <summary>
   /// The axis of an IRSpectra.
   /// </summary>
   public class VectorAxis : IVectorAxis
   {
      private double[] m_data;

      public bool ImplicitData { get; set; }

      public double First { get; set; }

      public double Last { get; set; }

      public int AxisUnit { get; set; }

      public string AxisUnitTextLong { get; set; }

      public int NumElements { get; set; }

      /// <summary>
      /// Keeps the values and sets NumElements to their count.
      /// </summary>
      public void SetData(double[] data)
      {
         m_data = data;
         NumElements = data.Length;
      }

      public double[] GetData()
      {
         return m_data;
      }
   }
}
