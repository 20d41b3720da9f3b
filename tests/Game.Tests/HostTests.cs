using System;
using System.IO;
using System.Reflection;
using Engine.UI;
using Gameplay;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// What the game's jobs need of its host, the engine: a button's event wired in its page's
    /// scene, player prefs that last between runs, and bodies that move by their velocities.
    /// </summary>
    [Collection("Engine")]
    public class HostTests : IDisposable
    {
        public void Dispose()
        {
            Steamworks.SteamAPI.StandInClient(false, false);
        }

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
            foreach (FieldInfo field in owner.GetType().GetFields())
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

        [Fact]
        public void Events_TheHomePagesPlayButtonWiredToItsPageMethodOpensThePlayPage()
        {
            // The store client runs, its account not logged on (the test's own call).
            Steamworks.SteamAPI.StandInClient(true, false);
            using (TestGame game = new TestGame())
            {
                game.WithStartPages()
                    .WithMenuPage<MP_Play>("MP_Play", page => WireObjects(page, 1))
                    .WithMenuPage<MP_Home>("MP_Home", page =>
                    {
                        WireObjects(page, 0);
                        // The play button's A runs a script function whose event the scene wires
                        // to the page's OnPlayPressed.
                        UiAction_ScriptFunction play = ScriptableObject.CreateInstance<UiAction_ScriptFunction>();
                        play.EventTrigger.AddListener(page.OnPlayPressed);
                        TestGame.Map(page, page.m_buttonPlay.m_inputActionMappings, "A", play);
                        page.m_firstUISelectableForNavInput = page.m_buttonPlay;
                    })
                    .Start();
                TestGame.PressStartOffline();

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

        [Fact]
        public void Physics_AVehicleDrivenForwardFromTheKeyboardMovesAlongTheGroundAndKeepsItsHeight()
        {
            using (TestLevel level = new TestLevel())
            {
                level.Launch(EGameMode.TeamDeathmatch, true, 1);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                Transform buggy = EntrantSystem.Instance().LocalLeadEntrant.Vehicle.transform;

                // The buggy comes to rest on its springs over the ground, then drives off with W
                // held, the keyboard's accelerator.
                for (int i = 0; i < 60; ++i)
                    EngineLoop.RunFrame();
                Vector3 start = buggy.position;
                Input.Press(KeyCode.W);
                for (int i = 0; i < 120; ++i)
                    EngineLoop.RunFrame();
                Input.Release(KeyCode.W);

                Assert.InRange(start.y, 0.1f, 1f);
                Assert.True(buggy.position.z - start.z > 10f, "moved " + (buggy.position - start));
                Assert.Equal(start.y, buggy.position.y, 0.05);
                Assert.Equal(start.x, buggy.position.x, 0.05);
                Assert.Empty(level.Game.Errors);
            }
        }
    }
}
