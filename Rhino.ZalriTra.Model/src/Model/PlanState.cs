namespace Rhino.ZalriTra.Model
{
    /// <summary>
    /// Values of Plan.State (see Plan.StateStr).
    /// </summary>
    public static class PlanState
    {
        //未发布
        public const int Edited = 0;
        //提交审核
        public const int Private = 1;
        //已拒绝
        public const int Audit = 2;
        //已发布
        public const int Complete = 3;
    }

    /// <summary>
    /// Values of the SyncState columns.
    /// </summary>
    public static class SyncState
    {
        public const int WaitUpload = 0;
        public const int Uploaded = 1;
    }
}
