using System;
using System.Collections.Generic;

using DataVectorInterfaces;

namespace DataContainers
{
   /// <summary>
   /// One infrared spectrum: a title, the file it came from, an abscissa and an ordinate axis,
   /// and the parameter objects (comments, string tables, bench and spectral information) that a
   /// reader attaches to it.
   /// </summary>
   public class IRSpectra : IDataVector
   {
      private IVectorAxis m_abscissa = new VectorAxis();
      private IVectorAxis m_ordinate = new VectorAxis();
      private List<object> m_paramObjects = new List<object>();

      public string Title { get; set; }

      public string FileName { get; set; }

      /// <summary>
      /// The parameter objects attached to the spectrum; empty at creation.
      /// </summary>
      public List<object> ParamObjects
      {
         get { return m_paramObjects; }
      }

      /// <summary>
      /// Hands out the abscissa for index 0 and the ordinate for index 1.
      /// </summary>
      public void GetAxisByIndex(int index, ref IVectorAxis axis)
      {
         switch (index)
         {
            case 0:
               axis = m_abscissa;
               break;
            case 1:
               axis = m_ordinate;
               break;
            default:
               throw new ArgumentOutOfRangeException("index");
         }
      }
   }
}
