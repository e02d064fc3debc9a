namespace GarreNex
{
    /// <summary>
    /// What VideoFrameViewModel.UpdateFormControl does to the video panels.
    /// </summary>
    public enum UIDelegateAction
    {
        ShowPreRecordedVideo,
        UpdateVideoControl
    }
}
