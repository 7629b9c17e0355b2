using System.Collections.Generic;

namespace DataContainers
{
   /// <summary>
   /// Named text values attached to a spectrum, such as a library's custom fields.
   /// </summary>
   public class StringTable
   {
      private readonly Dictionary<string, string> m_table = new Dictionary<string, string>();

      public Dictionary<string, string> Table
      {
         get { return m_table; }
      }
   }
}
