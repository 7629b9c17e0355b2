using System;
using System.Collections;

namespace DataFileInterfaces
{
   /// <summary>
   /// What every file reader plug-in tells its host about the format it reads.
   /// </summary>
   public interface IDataFileIOCommon
   {
      /// <summary>The type of the objects that the reader makes.</summary>
      Type DataContainerType { get; }

      /// <summary>The file extensions, with their dot, that the reader handles.</summary>
      IList Extensions { get; }

      string FormatName { get; }

      StorageType ContainerStructure { get; }
   }
}
