/*
 * Holds the collection and transform settings that a reader fills from a spectrum's stored header
 * numbers. Counts and codes are uint and measured quantities are float. Every member starts at
 * zero, and LbDump prints only the members that were set.
 */
namespace DataContainers
{
   /// <summary>
   /// How a spectrum was collected and transformed.
   /// </summary>
   public class SpectralInfo
   {
      public uint DataType { get; set; }
      public uint NumScans { get; set; }
      public uint NumScanPoints { get; set; }
      public uint FinalPeakPos { get; set; }
      public uint NumTransformPoints { get; set; }
      public uint NumBackgroundScans { get; set; }
      public uint ApodizationID { get; set; }
      public uint Duration { get; set; }
      public uint PhaseCorrectID { get; set; }
      public uint NumPostPeakPoints { get; set; }

      public float SampleSpacing { get; set; }
      public float LaserFrequency { get; set; }
      public float Aperture { get; set; }
      public float BackgroundGain { get; set; }
      public float RamanLaserFrequency { get; set; }
   }
}
