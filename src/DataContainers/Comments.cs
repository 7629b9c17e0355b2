namespace DataContainers
{
   /// <summary>
   /// Free comment text attached to a spectrum.
   /// </summary>
   public class Comments
   {
      private readonly string m_text;

      public Comments(string text)
      {
         m_text = text;
      }

      public string Text
      {
         get { return m_text; }
      }
   }
}
