namespace DataVectorResources
{
   /// <summary>
   /// Axis unit codes as a library header stores them.
   /// </summary>
   public enum AxisTypes
   {
      WAVENUMBERS_CM = 1,
      PERCENT_TRANSMITTANCE = 16,
      ABSORBANCE = 17
   }
}
