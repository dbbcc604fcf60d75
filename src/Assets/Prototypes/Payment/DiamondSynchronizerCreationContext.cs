/// <summary>
/// Dependencies a DiamondSynchronizer uses: user, wallet, user and consume APIs, and saving.
/// </summary>
public class DiamondSynchronizerCreationContext
{
	public UserModel User { get; set; }

	public DiamondWallet DiamondWallet { get; set; }

	public IUserApi UserApi { get; set; }

	public IDiamondConsumeApi DiamondConsumeApi { get; set; }

	public ISavable Savable { get; set; }
}
