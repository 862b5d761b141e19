namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;
    using GarmeVan.Configuration;

    [RPC("garmeVan.io.touch")]
    public interface ITouch
    {
        /// <summary>
        /// Gets or sets the area in which touches work. If the area is null, touches are not restricted
        /// </summary>
        [RPC]
        Rectangle AllowedArea { get; set; }
    }
}
