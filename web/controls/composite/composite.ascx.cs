// Composite page control, written by compositeHandler.BuildCompositeTemplate from the template
// ~/controls/composite/composite.ascx(.cs): class renamed, canvas id and child pages filled in.
public partial class controls_composite_composite : System.Web.UI.UserControl
{
    public int canvasId = 0;
}
