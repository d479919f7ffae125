/*
 * Shows the fields of the surface held in session in a repeater and writes back each field's grid
 * checkbox and grid order. ReloadControl lists the fields sorted by gridSequence then sequence and
 * refreshes the update panel; SaveControlData, run by the save button, reloads each field by the
 * id in its row and changes only isGrid and gridSequence. Errors in either are logged and redirect
 * to /error.
 */
using System;
using System.Reflection;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

// Grid options of the surface in session: which fields show in its grid, and in what order.
public partial class controls_admin_surfaceGrids : System.Web.UI.UserControl, IControlBase
{
    public void ReloadControl()
    {
        try
        {
            pnlResult.Visible = false;
            int surfaceId = 0;
            // Without a surface in session the id stays 0 and the filter is on surfaceId 0.
            if (utils.verifySession("surface"))
                surfaceId = ((oSurface)Session["surface"]).recId;
            rptGridFields.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "gridSequence,sequence", "pal_", false);
            rptGridFields.DataBind();
            upGrids.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGrids:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false lets the request go on instead of aborting the thread.
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData()
    {
        try
        {
            foreach (RepeaterItem item in rptGridFields.Items)
            {
                // The hidden field holds the field's recId; the stored record is reloaded so its
                // other columns keep their values on update.
                string recId = ((HiddenField)item.FindControl("hdnFieldId")).Value;
                int gridSequence = 0;
                // Text that isn't a whole number leaves gridSequence at 0.
                int.TryParse(((TextBox)item.FindControl("txtGridSequence")).Text, out gridSequence);
                foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", recId, "", "pal_", false))
                {
                    field.isGrid = ((CheckBox)item.FindControl("chkIsGrid")).Checked;
                    field.gridSequence = gridSequence;
                    xData.UpdateTyped("recId", recId, typeof(oSurfaceField), field, "pal_", false);
                }
            }
            pnlResult.Visible = true;
            lblResult.Text = "the grid options were saved successfully.";
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGrids:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnSaveGrid_Click(object sender, EventArgs e)
    {
        SaveControlData();
    }
}
