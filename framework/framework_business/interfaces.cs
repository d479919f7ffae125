namespace framework_business
{
    /// <summary>A control that its host reloads after setting its context.</summary>
    public interface IControlBase
    {
        void ReloadControl();
    }

    /// <summary>A generated surface app control; the host hands it the surface to show.</summary>
    public interface ISurfaceBase
    {
        oSurface SurfaceApp { get; set; }
    }
}
