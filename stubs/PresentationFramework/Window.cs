// Stand-in for WPF's PresentationFramework assembly, which Mono lacks: the plug-in's build compiles
// against the real one, and this is copied beside FrontHost only so that Mono can load the plug-in's
// classes that hold a SearchWpf (a Window). It has no window: whatever shows one fails for want of WPF.
namespace System.Windows
{
    /// <summary>
    /// This is empty, unlike WPF's Window, which has Close and Topmost.
    /// </summary>
    public class Window
    {
    }
}
