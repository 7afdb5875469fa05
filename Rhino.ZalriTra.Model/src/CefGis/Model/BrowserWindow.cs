/*
 * Names the two browser windows, the main interface and the cycling page.
 */
namespace Rhino.ZalriTra.CefGis.Model
{
    public enum BrowserWindow
    {
        //主界面
        Main = 0,

        //骑行页面
        Cycling = 1
    }
}
