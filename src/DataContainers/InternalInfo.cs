namespace DataContainers
{
   /// <summary>
   /// Facts about the source of a spectrum that are not part of its measurement.
   /// </summary>
   public class InternalInfo
   {
      private readonly bool m_isUserCreated;

      /// <param name="isUserCreated">true when the spectrum comes from a user-created library</param>
      public InternalInfo(bool isUserCreated)
      {
         m_isUserCreated = isUserCreated;
      }

      public bool IsUserCreated
      {
         get { return m_isUserCreated; }
      }
   }
}
