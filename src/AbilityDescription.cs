/*
 * Shows the title and description of the weapon given to SetWaepon, translated through
 * Localisation, together with its on-screen sprite. It rewrites all three UI elements on every
 * update.
 */
using UI;
using Engine.UI;
public class AbilityDescription : global::Engine.UI.UiControl
{
	[ShowInUiEditor]
	public global::Engine.UI.UiText m_abilityTitle;
	[ShowInUiEditor]
	public global::Engine.UI.UiText m_abilityDescription;
	[ShowInUiEditor]
	public UnityEngine.UI.Image m_abilityImage;
	private UiWeapon m_weaponProperties;
	public void SetWaepon(UI.UiWeapon wp)
	{
		m_weaponProperties = wp;
	}
	public override void _Update()
	{
		base._Update();
		// Until SetWaepon receives a non-null weapon, the three elements keep whatever text and
		// sprite they already had.
		if (m_weaponProperties != null)
		{
			m_abilityTitle.text = Engine.Localisation.GetTranslation(m_weaponProperties.locTagTitle);
			m_abilityDescription.text = Engine.Localisation.GetTranslation(m_weaponProperties.locTagDescription);
			m_abilityImage.sprite = m_weaponProperties.OsdSprite;
		}
	}
}
