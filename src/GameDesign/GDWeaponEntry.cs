using System;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// A weapon as an object carries it: the weapon asset, the slot it fills, and the model it is
    /// shown with. Create builds the weapon under the object's weapon root.
    /// </summary>
    [Serializable]
    public class GDWeaponEntry
    {
        [Tooltip("The weapon")]
        [SerializeField] private GDWeapon m_weapon;

        [Tooltip("The slot the weapon fills")]
        [SerializeField] private GDWeaponType m_weaponType = GDWeaponType.Primary;

        [Tooltip("The model shown for the weapon; none means the weapon has no model of its own")]
        [SerializeField] private GameObject m_weaponModel;

        public GDWeapon Weapon
        {
            get { return m_weapon; }
        }

        /// <summary>
        /// Adds a child object under the parent holding a GDWeaponComponent that plays the weapon,
        /// with a copy of the model below it. The owner picks the component up when it initialises
        /// its gameplay components.
        /// </summary>
        public GDWeaponComponent Create(GDObject owner, GameObject parent, UI.UiWeapon uiProperties)
        {
            GameObject weaponObject = new GameObject(m_weapon.name);
            weaponObject.transform.SetParent(parent.transform, false);

            GDWeaponComponent weaponComponent = weaponObject.AddComponent<GDWeaponComponent>();
            weaponComponent.WeaponAsset = m_weapon;
            weaponComponent.WeaponType = m_weaponType;
            weaponComponent.UiProperties = uiProperties;

            if (m_weaponModel != null)
            {
                GameObject model = UnityEngine.Object.Instantiate(m_weaponModel);
                model.transform.SetParent(weaponObject.transform, false);
                weaponComponent.WeaponModel = model;
            }

            return weaponComponent;
        }
    }
}
