/// <summary>
/// Resizable weapon item list whose new slots each get a freshly created item.
/// </summary>
public class GuiWeaponCellList : ResizableArray<WeaponListView.Item>
{
	public GuiWeaponCellList ()
	{
	}

	protected override WeaponListView.Item CreateItem()
	{
		return new WeaponListView.Item();
	}
}
