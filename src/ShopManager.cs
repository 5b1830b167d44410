/// <summary>
/// Holds the shop's services: the adverts that unlock theme trials and the in-app purchases of
/// the themes.
/// </summary>
public class ShopManager : Singleton<ShopManager>
{
    public AdsManager Ads { get; private set; }
    public Purchaser InApp { get; private set; }

    private void Awake()
    {
        if (!initialized)
            Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();

        Ads = new AdsManager();

        InApp = new Purchaser();
        InApp.Initialize();
    }
}
