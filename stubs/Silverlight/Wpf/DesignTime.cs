// Stand-in for Silverlight members that WPF names otherwise: DesignerProperties.IsInDesignTool and the
// argument-less FocusManager.GetFocusedElement(), as C# 14 static extension members.
using System.Windows;
using System.Windows.Input;

namespace System.ComponentModel
{
    public static class SilverlightDesignerProperties
    {
        extension(DesignerProperties)
        {
            /// <summary>The program never runs inside a designer here.</summary>
            public static bool IsInDesignTool => false;
        }
    }
}

namespace System.Windows.Input
{
    public static class SilverlightFocusManager
    {
        extension(FocusManager)
        {
            public static object GetFocusedElement()
            {
                return Keyboard.FocusedElement;
            }
        }
    }
}
