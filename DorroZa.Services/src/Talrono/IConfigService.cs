namespace DorroZa.Services.Talrono
{
    /// <summary>
    /// Running configuration access of Talrono devices (over their web interface).
    /// </summary>
    public interface IConfigService : Config.IService
    {
    }
}
