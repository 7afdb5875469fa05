namespace Rhino.ZalriTra.Services
{
    /// <summary>
    /// 课程类型; the types themselves are listed by WorkoutService.GetTypes().
    /// </summary>
    public class WorkoutTypeService
    {
    }
}
