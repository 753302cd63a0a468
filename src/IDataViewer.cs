/// <summary>
/// What a plot asks of the data viewer that holds it.
/// </summary>
public interface IDataViewer {
    bool GetSaveTraceData();
    bool GetSaveOnPlotStop();
    void SetDirty(bool new_dirty);
    void AutoSaveWorkspace();
}
