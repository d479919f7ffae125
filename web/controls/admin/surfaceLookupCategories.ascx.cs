/*
 * Manages picklist categories with one form: the repeater lists all categories, an edit link or
 * the new button fills the form, and the save button inserts or updates depending on the id in the
 * hidden field. That hidden field is the state shared across postbacks: a value above 0 means
 * edit, otherwise insert, and after an insert it takes the new id.
 */
using System;
using System.Reflection;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

// Lists, adds and edits the picklist categories (oSurfaceLookupCategory) of the categories modal.
public partial class controls_admin_surfaceLookupCategories : System.Web.UI.UserControl
{
    private void BindCategories()
    {
        rptCategories.DataSource = xData.GetTypedCollection("recId", typeof(oSurfaceLookupCategory), "lookupCategory", "pal_", false);
        rptCategories.DataBind();
    }

    private void ShowCategory(oSurfaceLookupCategory category)
    {
        // btnSaveCategory_Click chooses between insert and update from this hidden value.
        hdnCategoryId.Value = category.recId.ToString();
        txtCategory.Value = category.lookupCategory;
        chkCategoryActive.Checked = category.isActive;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Only the first load binds here; later binds follow each save.
            if (!Page.IsPostBack)
                BindCategories();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkEditCategory_Click(object sender, EventArgs e)
    {
        try
        {
            pnlResult.Visible = false;
            // CommandArgument holds the category's recId; the loop fills the form with the match
            // and leaves it unchanged if none is found.
            foreach (oSurfaceLookupCategory category in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "recId", ((LinkButton)sender).CommandArgument, "", "pal_", false))
                ShowCategory(category);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNewCategory_Click(object sender, EventArgs e)
    {
        pnlResult.Visible = false;
        // A fresh object keeps recId at its default, so the next save inserts when that is not
        // above 0; the form starts active.
        ShowCategory(new oSurfaceLookupCategory { isActive = true });
    }

    protected void btnSaveCategory_Click(object sender, EventArgs e)
    {
        try
        {
            oSurfaceLookupCategory category = new oSurfaceLookupCategory();
            // A hidden value that isn't an integer throws here and ends in the catch.
            category.recId = int.Parse(hdnCategoryId.Value);
            category.lookupCategory = txtCategory.Value.Trim();
            category.isActive = chkCategoryActive.Checked;
            pnlResult.Visible = true;
            if (category.lookupCategory == "")
                lblResult.Text = "Please enter a category name.";
            else if (category.recId > 0)
            {
                if (xData.UpdateTyped("recId", category.recId.ToString(), typeof(oSurfaceLookupCategory), category, "pal_", false))
                    lblResult.Text = "your changes were updated successfully.";
            }
            else if (xData.VerifyExists("recId", typeof(oSurfaceLookupCategory), "lookupCategory", category.lookupCategory, "", "pal_", false))
                lblResult.Text = "A category with this name already exists on the system";
            else
            {
                category.recId = xData.SaveTyped("recId", typeof(oSurfaceLookupCategory), category, "pal_", false);
                if (category.recId > 0)
                {
                    // Storing the new id turns a repeated save into an update instead of a second
                    // insert.
                    hdnCategoryId.Value = category.recId.ToString();
                    lblResult.Text = "your category was created successfully.";
                }
            }
            // The list is rebound after every save attempt, including one that only showed a
            // message.
            BindCategories();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
