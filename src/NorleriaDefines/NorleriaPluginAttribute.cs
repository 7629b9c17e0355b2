using System;

namespace NorleriaDefines
{
   /// <summary>
   /// Marks a class that a host program loads as a plug-in: the host creates it and calls it
   /// through the interfaces that it implements.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, Inherited = false)]
   public class NorleriaPluginAttribute : Attribute
   {
   }
}
