/*
 * Dumps a library through the same plug-in interfaces that a host uses. Main has FindPlugin pick a
 * reader by file extension, checks the file with isValid, and then runs one of three modes. With
 * no further argument it prints the header info, the entry count and the catalog. With "all" it
 * walks every entry with Open, GetFirstEntry, GetNextEntry and Close. With an index it reads one
 * entry through makeObj, and DumpSpectrum prints that entry's axes, data and parameter objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using DataContainers;
using DataFileInterfaces;
using DataVectorInterfaces;
using NorleriaDefines;

namespace LbDump
{
   /// <summary>
   /// Stands in for the host program that loads the plug-in: finds the [NorleriaPlugin] class of
   /// the library's assembly that reads the file's extension, creates it, and then uses it only
   /// through IDataGroupFileReader and IDataLibFileReader.
   /// </summary>
   internal static class Program
   {
      private static int Main(string[] args)
      {
         if (args.Length == 0)
         {
            Console.WriteLine("usage: LbDump <library> [<index> | all [options]]");
            return 1;
         }

         string file = args[0];
         // The extension is lowercased so that ".LBT" matches ".lbt". FindPlugin gives null when
         // no reader claims the extension, and the || stops before isValid is called on null.
         IDataFileIOCommon plugin = FindPlugin(Path.GetExtension(file).ToLowerInvariant());
         if (plugin == null || !((IDataGroupFileReader)plugin).isValid(file))
         {
            Console.WriteLine("{0}: not a complete .lbt/.lbd library pair", file);
            return 1;
         }

         // The same instance is used through both reader interfaces, and each cast throws if the
         // plug-in lacks that interface.
         IDataGroupFileReader group = (IDataGroupFileReader)plugin;
         IDataLibFileReader lib = (IDataLibFileReader)plugin;

         if (args.Length == 1)
         {
            Console.WriteLine(plugin.FormatName);
            foreach (KeyValuePair<string, string> pair in group.GetInfo(file))
               Console.WriteLine("{0}: {1}", pair.Key, pair.Value.Trim());
            Console.WriteLine("entries: {0}", lib.EntryCount(file));
            foreach (KeyValuePair<int, string> entry in group.GetGroupCatalog(file))
               Console.WriteLine("{0}: {1}", entry.Key, entry.Value);
         }
         else if (args[1] == "all")
         {
            // An optional third argument carries the load option bits, such as "0xA400A".
            bool opened = (args.Length > 2) ? lib.Open(file, ParseOptions(args[2])) : lib.Open(file);
            // The loop ends when GetNextEntry gives null. If Open fails the loop starts at null
            // and reads nothing, but Close is still called.
            for (object s = opened ? lib.GetFirstEntry() : null; s != null; s = lib.GetNextEntry())
            {
               IRSpectra spectrum = (IRSpectra)s;
               double[] y = Axis(spectrum, 1).GetData();
               // FileName is preferred when set, since the abridged read stores the entry's index
               // there.
               Console.WriteLine("{0}  {1} points  {2} .. {3}",
                  spectrum.FileName ?? spectrum.Title, y.Length, y[0].ToString("G7"), y[y.Length - 1].ToString("G7"));
            }
            lib.Close();
         }
         else
         {
            try
            {
               // makeObj throws ArgumentOutOfRangeException for an index past the last record, and
               // that becomes the "no entry" message.
               DumpSpectrum((IRSpectra)group.makeObj(file, int.Parse(args[1])));
            }
            catch (ArgumentOutOfRangeException)
            {
               Console.WriteLine("{0}: no entry {1}", file, args[1]);
               return 1;
            }
         }
         return 0;
      }

      /// <summary>
      /// Only the assembly that defines IDataFileIOCommon is searched. Each class carrying the
      /// plug-in attribute directly (inherit false) is created with its parameterless constructor
      /// before its Extensions are checked, and the first match wins.
      /// </summary>
      private static IDataFileIOCommon FindPlugin(string extension)
      {
         foreach (Type type in typeof(IDataFileIOCommon).Assembly.GetTypes())
         {
            if (type.IsDefined(typeof(NorleriaPluginAttribute), false) && typeof(IDataFileIOCommon).IsAssignableFrom(type))
            {
               IDataFileIOCommon plugin = (IDataFileIOCommon)Activator.CreateInstance(type);
               if (plugin.Extensions.Contains(extension))
                  return plugin;
            }
         }
         return null;
      }

      /// <summary>
      /// NumberStyles.HexNumber does not accept a "0x" prefix, so it is cut off first. For example,
      /// "0xA400A" parses "A400A" to 671754, and "12" parses as decimal 12.
      /// </summary>
      private static int ParseOptions(string text)
      {
         if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            return int.Parse(text.Substring(2), NumberStyles.HexNumber);
         return int.Parse(text);
      }

      /// <summary>
      /// GetAxisByIndex hands the axis back through ref. IRSpectra throws for any index other than
      /// 0 or 1.
      /// </summary>
      private static IVectorAxis Axis(IRSpectra spectrum, int index)
      {
         IVectorAxis axis = null;
         ((IDataVector)spectrum).GetAxisByIndex(index, ref axis);
         return axis;
      }

      private static void DumpSpectrum(IRSpectra spectrum)
      {
         IVectorAxis x = Axis(spectrum, 0);
         IVectorAxis y = Axis(spectrum, 1);

         Console.WriteLine("title: {0}", spectrum.Title);
         // The abscissa is printed as its range and count because it may be implicit and hold no
         // values. Only the ordinate's values are listed.
         Console.WriteLine("x: {0} .. {1}, {2} points, {3}", x.First, x.Last, x.NumElements, x.AxisUnitTextLong);
         Console.WriteLine("y: {0}: {1}", y.AxisUnitTextLong, string.Join(" ", Array.ConvertAll(y.GetData(), v => v.ToString("G7"))));

         foreach (object param in spectrum.ParamObjects)
         {
            if (param is Comments)
            {
               Console.Write("comments: {0}", ((Comments)param).Text);
            }
            else if (param is StringTable)
            {
               foreach (KeyValuePair<string, string> row in ((StringTable)param).Table)
                  Console.WriteLine("{0}: {1}", row.Key, row.Value);
            }
            else
            {
               // The filled members of the other parameter objects (BenchInfo, SpectralInfo, ...).
               foreach (PropertyInfo property in param.GetType().GetProperties())
               {
                  object value = property.GetValue(param);
                  // A property is printed only when it differs from its type's default made by
                  // Activator.CreateInstance. For example, a BenchInfo whose BeamsplitterID stayed
                  // 0 shows no such line.
                  if (!value.Equals(Activator.CreateInstance(property.PropertyType)))
                     Console.WriteLine("{0}.{1}: {2}", param.GetType().Name, property.Name, value);
               }
            }
         }
      }
   }
}
