namespace DataFileInterfaces
{
   /// <summary>
   /// How a file format stores its data containers.
   /// </summary>
   public enum StorageType
   {
      /// <summary>Many spectra, each at its own place in the file.</summary>
      MULTIPLESPECTRALOCATIONS
   }
}
