namespace CalnoNia
{
   /// <summary>
   /// Holds a workstation's offline-replay settings. As a struct it is copied on assignment, and it
   /// defaults to zero playback with both flags false.
   /// </summary>
   public struct PlaybackCfg
   {
      int mMaxWsPlayback;
      bool mbForceOffline;
      bool mbPreventOfflineReplay;

      /// <summary>
      /// Read or Set the Max Workstation playback
      /// </summary>
      public int MaxWsPlayback
      {
         get
         {
            return mMaxWsPlayback;
         }
         set
         {
            mMaxWsPlayback = value;
         }
      }

      /// <summary>
      /// Read or Set whether to Force the workstation off-line
      /// </summary>
      public bool ForceOffline
      {
         get
         {
            return mbForceOffline;
         }
         set
         {
            mbForceOffline = value;
         }
      }

      /// <summary>
      /// Read or Set Whether we are to prevent the workstation from off-line replay
      /// </summary>
      public bool PreventOfflineReplay
      {
         get
         {
            return mbPreventOfflineReplay;
         }
         set
         {
            mbPreventOfflineReplay = value;
         }
      }
   }
}
