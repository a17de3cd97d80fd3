namespace DRAVEVIO.Robotics.RIM
{
   /// <summary>
   /// This  class represents the progress information.
   /// </summary>
   public sealed class ProgressInformation
   {
      /// <summary>
      /// Gets Task Name.
      /// </summary>
      /// <value>Task name.</value>
      public string TaskName { get; internal set; }
      /// <summary>
      /// Gets Module Name.
      /// </summary>
      /// <value>Module Name.</value>
      public string ModuleName { get; internal set; }
      /// <summary>
      /// Gets Percent.
      /// </summary>
      /// <value>Percent.</value>
      public int Percent { get; internal set; }
      /// <summary>
      /// Gets Progress Status.
      /// </summary>
      /// <value>Progress Status.</value>
      public ProgressStatus ProgressStatus { get; internal set; }
   }
}
