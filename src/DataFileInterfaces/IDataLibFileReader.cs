using System.Collections;

namespace DataFileInterfaces
{
   /// <summary>
   /// Reads the entries of a library one after the other: Open, GetFirstEntry, GetNextEntry
   /// until it gives null, then Close.
   /// </summary>
   public interface IDataLibFileReader
   {
      void Close();

      object GetFirstEntry();

      object GetNextEntry();

      bool Open(string filename);

      /// <summary>Opens the library with reader-specific load option bits.</summary>
      bool Open(string filename, int options);

      /// <summary>The number of live entries in the library, 0 when it can't be read.</summary>
      int EntryCount(string filename);

      /// <summary>The extensions of the files that must all be there.</summary>
      IList RequiredExtensions { get; }

      IList OptionalExtensions { get; }

      /// <summary>The extensions under which the library may be named.</summary>
      IList AliasExtensions { get; }
   }
}
