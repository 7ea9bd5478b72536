namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.Common
{
   #region Using Directives


   #endregion

   /// <summary>
   /// Define properties to store timeout values
   /// </summary>
   public struct DriftTimeout
   {
      /// <summary>
      /// define monitor form timeout in milliseconds
      /// </summary>
      public struct MonitorForm
      {
         /// <summary>
         /// Description
         /// </summary>
         public const string Description = "Timeout in milliseconds to wait for AxSessionForm thread";
         /// <summary>
         /// Timeout
         /// </summary>
         public static int Timeout = 10000;
      }

      /// <summary>
      /// define host ready timeout in milliseconds
      /// </summary>
      public struct HostReady
      {
         /// <summary>
         /// Description
         /// </summary>
         public const string Description = "Timeout in milliseconds to wait for Drift host ready callback after connecting to a session";
         /// <summary>
         /// Timeout
         /// </summary>
         public static int Timeout = 10000;
      }

      /// <summary>
      /// define attention key timeout in milliseconds
      /// </summary>
      public struct ScreenReady
      {
         /// <summary>
         /// Description
         /// </summary>
         public const string Description = "Timeout in milliseconds to wait for Drift to indicate data retrieved from host after sending an attention key";
         /// <summary>
         /// Timeout
         /// </summary>
         public static int Timeout = 8000;
      }

      /// <summary>
      /// define timeout for the Drif control property in seconds
      /// </summary>
      public struct DriftReady
      {
         /// <summary>
         /// Description
         /// </summary>
         public const string Description = "Timeout in seconds used to set the Drift timeout property which should represent the seconds to wait for response from the host before sending host timeout callback message";
         /// <summary>
         /// Timeout
         /// </summary>
         public static int Timeout = 8;
      }
   }
}
