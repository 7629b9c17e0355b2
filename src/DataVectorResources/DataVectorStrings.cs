namespace DataVectorResources
{
   /// <summary>
   /// Display texts for the axis units.
   /// </summary>
   public static class DataVectorStrings
   {
      /// <summary>
      /// The long title of an axis unit; a code with no title of its own gets one that states
      /// its number.
      /// </summary>
      public static string GetLongAxisTitle(AxisTypes axisType)
      {
         switch (axisType)
         {
            case AxisTypes.WAVENUMBERS_CM:
               return "Wavenumbers (cm-1)";
            case AxisTypes.PERCENT_TRANSMITTANCE:
               return "%Transmittance";
            case AxisTypes.ABSORBANCE:
               return "Absorbance";
            default:
               return "Axis unit " + (int)axisType;
         }
      }
   }
}
