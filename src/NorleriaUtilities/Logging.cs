using System.Diagnostics;
using System.Reflection;

namespace NorleriaUtilities
{
   /// <summary>
   /// Diagnostic logging for exceptions that a reader catches and recovers from.
   /// </summary>
   public static class Logging
   {
      /// <summary>
      /// Writes one line through System.Diagnostics.Trace naming the method that called it.
      /// Called from a catch block; prints nothing to the console and never throws.
      /// </summary>
      public static void LogException()
      {
         MethodBase caller = new StackFrame(1, false).GetMethod();
         string where = (caller == null) ? "an unknown method" : caller.DeclaringType + "." + caller.Name;

         Trace.WriteLine("Exception caught and handled in " + where, "NorleriaUtilities");
      }
   }
}
