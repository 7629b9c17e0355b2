namespace DataVectorInterfaces
{
   /// <summary>
   /// A data vector made of axes: index 0 is the abscissa, index 1 the ordinate.
   /// </summary>
   public interface IDataVector
   {
      /// <summary>
      /// Hands out the axis at index: 0 is the abscissa, 1 the ordinate.
      /// </summary>
      void GetAxisByIndex(int index, ref IVectorAxis axis);
   }
}
