using System;
using System.IO;
using Engine;
using Engine.UI;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// What the game's jobs need of its host, the engine: a button's event wired in its page's
    /// scene, and player prefs that last between runs.
    /// </summary>
    [Collection("Engine")]
    public class HostTests
    {
        private static T NewChild<T>(Component parent, string name) where T : Component
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// What a page's scene wires to the control's fields: a child for each, with the field's
        /// component, a button animated by its own animator; to the depth given, the same for
        /// their fields.
        /// </summary>
        private static void WireObjects(Component owner, int depth)
        {
            foreach (System.Reflection.FieldInfo field in owner.GetType().GetFields())
            {
                Type type = field.FieldType;
                if (field.GetValue(owner) as UnityEngine.Object != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract)
                    continue;
                GameObject child = NewChild<RectTransform>(owner, field.Name).gameObject;
                if (type == typeof(GameObject))
                {
                    field.SetValue(owner, child);
                    continue;
                }
                if (typeof(UiSelectable).IsAssignableFrom(type))
                    child.AddComponent<Animator>();
                Component component = child.AddComponent(type);
                if (component is UiSelectable)
                    SetSerializedField(component, "m_Transition", UiSelectable.Transition.Animation);
                field.SetValue(owner, component);
                if (depth > 0)
                    WireObjects(component, depth - 1);
            }
        }

        /// <summary>The frontend's way in: the boot page, in the boot group, and the press start page.</summary>
        private static TestGame WithFrontendPages(TestGame game)
        {
            return game.WithPage(typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Boot, "MP_Boot", () => WireObjects(new GameObject("MP_Boot").AddComponent<MP_Boot>(), 0))
                .WithMenuPage<MP_PressStart>("MP_PressStart", page => WireObjects(page, 0));
        }

        [Fact]
        public void Events_TheHomePagesPlayButtonWiredToItsPageMethodOpensThePlayPage()
        {
            using (TestGame game = new TestGame())
            {
                WithFrontendPages(game)
                    .WithMenuPage<MP_Play>("MP_Play", page => WireObjects(page, 1))
                    .WithMenuPage<MP_Home>("MP_Home", page =>
                    {
                        WireObjects(page, 0);
                        // The play button's A runs a script function whose event the scene wires
                        // to the page's OnPlayPressed.
                        UiAction_ScriptFunction play = ScriptableObject.CreateInstance<UiAction_ScriptFunction>();
                        play.EventTrigger.AddListener(page.OnPlayPressed);
                        page.PageActions.Add(play);
                        play.ActionId = page.PageActions.Count;
                        UiInput.UiInputToActionMapping mapping = new UiInput.UiInputToActionMapping();
                        mapping.m_inputTypeHashId = HashUtils.HashString("A");
                        mapping.m_actionHashId = play.ActionId;
                        page.m_buttonPlay.m_inputActionMappings.Add(mapping);
                        page.m_firstUISelectableForNavInput = page.m_buttonPlay;
                    })
                    .Start();
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId);
                // Press start makes the keyboard's player the lead. Signing in needs the store
                // client, which doesn't run here, so the test goes on to the home page as the
                // press start page does once signed in.
                TestGame.Press(KeyCode.Return);
                MenuSystem.Instance().Forward(MP_Home.c_pageId, false);
                RunUntil(() => MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);

                TestGame.Press(KeyCode.Return);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Play.c_pageId);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void PlayerPrefs_TheFirstRunFlagSetInOneRunIsReadInTheNext()
        {
            // The prefs of these runs go to a folder of the test's own, not the user's.
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string folder = Path.Combine(Path.GetTempPath(), "HostTests-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                // The first run sets the resolution found for the graphics card, 1680x1050 for
                // the plain device, and marks the run; the next leaves the display's own.
                using (TestGame game = new TestGame())
                {
                    game.Start();
                    Assert.Equal(1680, Screen.width);
                }
                using (TestGame game = new TestGame())
                {
                    game.Start();
                    Assert.Equal(1920, Screen.width);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
                Directory.Delete(folder, true);
            }
        }
    }
}
