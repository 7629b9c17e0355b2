using System.Collections.Generic;

namespace DataFileInterfaces
{
   /// <summary>
   /// Reads a file that holds a group of data objects, all at once or one by index.
   /// </summary>
   public interface IDataGroupFileReader
   {
      /// <summary>The title of each object, by its position in the group.</summary>
      Dictionary<int, string> GetGroupCatalog(string fileName);

      bool isValid(string file);

      object makeObj(string fileName, int index);

      object makeObj(int index, string fileName);

      /// <summary>Every object of the group, in order.</summary>
      List<object> makeObj(string fileName);

      /// <summary>Name and value pairs describing the file, null when it can't be read.</summary>
      List<KeyValuePair<string, string>> GetInfo(string filename);
   }
}
