namespace FactoryIO.Scripting
{
    /// <summary>
    /// The camera models; a saved camera position names its model.
    /// </summary>
    public enum CameraType
    {
        OrbitCamera,
        FlyCamera,
        FPSCamera
    }
}
