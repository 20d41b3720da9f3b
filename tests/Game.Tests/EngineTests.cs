using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Engine;
using OnlineServices.Utility;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The engine part's own jobs: config assets, camera bindings, vehicle springs, smoothing,
    /// checksums, transforms and input.
    /// </summary>
    [Collection("Engine")]
    public class EngineTests
    {
        private class TestConfig : ConfigObject
        {
            public int m_value = 7;
        }

        [Fact]
        public void LoadOrCreate_CreatesTheConfigWithItsDefaultsWhenNoAssetExists()
        {
            EngineLoop.Reset();

            Assert.Null(ConfigObject.Load<TestConfig>("NoSuchConfig"));

            TestConfig config = ConfigObject.LoadOrCreate<TestConfig>("NoSuchConfig");

            Assert.NotNull(config);
            Assert.Equal(7, config.m_value);
        }

        [Fact]
        public void LoadOrCreate_ReturnsTheLoadedAssetWhenOneExists()
        {
            EngineLoop.Reset();
            TestConfig asset = ScriptableObject.CreateInstance<TestConfig>();
            asset.m_value = 3;
            Resources.Add("Config/Present", asset);

            Assert.Same(asset, ConfigObject.LoadOrCreate<TestConfig>("Present"));
        }

        [Fact]
        public void KeyboardEnterPressesHoldsAndReleasesTheUiPadsAButton()
        {
            EngineLoop.Reset();
            GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
            try
            {
                gameManager.Register(new PauseOnFocus());
                new GameStateLevel();
                GameInputModule input = new GameInputModule();
                input.Initialise();
                UiGamePad pad = input.GetAnyInput().UiGamePad;

                Input.Press(KeyCode.Return);
                input.Update();
                Assert.True(pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A));
                Assert.Equal(GameInputModule.eDeviceType.Keyboard, input.LastValidInputProvider.GetDeviceType());

                input.Update();
                Assert.True(pad.GetButtonHeld(CommonGamePad.CommonButtons.BUTTON_A));
                Assert.False(pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A));

                Input.Release(KeyCode.Return);
                input.Update();
                Assert.True(pad.GetButtonReleased(CommonGamePad.CommonButtons.BUTTON_A));
            }
            finally
            {
                // A game manager that never started keeps its instance when destroyed, so the
                // next test would find this one.
                typeof(GameManager).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        [Fact]
        public void SandboxBootRunsGameTimeInSecondsWithoutTheGameManager()
        {
            EngineLoop.Reset();
            BootConfig config = ScriptableObject.CreateInstance<BootConfig>();
            config.SandboxMode = true;
            Resources.Add("Config/BootConfig", config);
            List<string> errors = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                    errors.Add(condition);
            };
            Application.logMessageReceived += onLog;
            SteamAPI.StandInStoreCheck(false);
            try
            {
                // No boot scene is loaded, so the sandbox time updater is all the boot starts.
                BootController.OnInitialSceneLoaded();
                EngineLoop.Run(1);
                double start = GameTime.LocalTime;
                Thread.Sleep(100);
                EngineLoop.Run(1);

                Assert.NotNull(GameObject.Find("TimeUpdater"));
                Assert.InRange(GameTime.LocalTime - start, 0.09, 1.0);
                Assert.Empty(errors);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                SteamAPI.StandInStoreCheck(true);
            }
        }

        [Fact]
        public void SplitScreenBindings_PutTheGameAndUiCamerasInTheFirstPlayersArea()
        {
            Assert.Equal(CameraSplitScreenMode.FullScreen, CameraSplitScreenBindings.Get(CameraID.GameCamera0, SplitScreenMode.SinglePlayer));
            Assert.Equal(CameraSplitScreenMode.TopHalf, CameraSplitScreenBindings.Get(CameraID.GameCamera0, SplitScreenMode.HorizontalSplit));
            Assert.Equal(CameraSplitScreenMode.LeftHalf, CameraSplitScreenBindings.Get(CameraID.UiCamera0, SplitScreenMode.VerticalSplit));
            Assert.Equal(CameraSplitScreenMode.TopLeft, CameraSplitScreenBindings.Get(CameraID.UiCamera0, SplitScreenMode.QuadSplit));
            Assert.Equal(CameraSplitScreenMode.None, CameraSplitScreenBindings.Get(CameraID.DebugCamera, SplitScreenMode.SinglePlayer));
        }

        [Fact]
        public void VehicleSpring_PushesWhenCompressedAndPullsWhenStretched()
        {
            VehicleSpring spring = new VehicleSpring();
            VehicleSpring.SpringParams springParams = new VehicleSpring.SpringParams();
            springParams.m_compressionStrength = 100.0f;
            springParams.m_reboundStrength = 10.0f;
            springParams.m_idealLength = 1.0f;
            spring.setUp(springParams);

            // Suspension top above the ground: the axis points down, from A to B.
            Vector3 force;
            spring.calcForce(out force, new Vector3(0, 0.5f, 0), Vector3.zero, Vector3.zero, Vector3.zero);
            Assert.Equal(0.5f, spring.m_currentLength, 4);
            Assert.Equal(-1.0f, spring.m_springAxis.y, 4);
            Assert.Equal(50.0f, force.y, 3);

            spring.calcForce(out force, new Vector3(0, 1.5f, 0), Vector3.zero, Vector3.zero, Vector3.zero);
            Assert.Equal(-5.0f, force.y, 3);
        }

        [Fact]
        public void VehicleSpring_DampsClosingWithCompressionDampingAndOpeningWithRebound()
        {
            VehicleSpring spring = new VehicleSpring();
            VehicleSpring.SpringParams springParams = new VehicleSpring.SpringParams();
            springParams.m_compressionDamping = 4.0f;
            springParams.m_reboundDamping = 1.0f;
            springParams.m_idealLength = 1.0f;
            spring.setUp(springParams);

            Vector3 force;
            // At rest length, A moving down onto B at 2 per second: the spring resists by pushing A up.
            spring.calcForce(out force, Vector3.up, Vector3.zero, new Vector3(0, -2, 0), Vector3.zero);
            Assert.Equal(8.0f, force.y, 3);

            spring.calcForce(out force, Vector3.up, Vector3.zero, new Vector3(0, 2, 0), Vector3.zero);
            Assert.Equal(-2.0f, force.y, 3);
        }

        [Fact]
        public void FramerateCompensatedTween_GivesTheSameResultForOneLongOrTwoShortSteps()
        {
            float oneStep = Engine.Tween.FramerateCompensatedTween(0.0f, 10.0f, 3.0f, 0.1f);
            float twoSteps = Engine.Tween.FramerateCompensatedTween(Engine.Tween.FramerateCompensatedTween(0.0f, 10.0f, 3.0f, 0.05f), 10.0f, 3.0f, 0.05f);

            Assert.Equal(oneStep, twoSteps, 4);
            Assert.True(oneStep > 0.0f && oneStep < 10.0f);
        }

        [Fact]
        public void SDBMHash_DependsOnTheValuesAndTheirOrderAndStartsAgainOnReset()
        {
            SDBMHash hash = new SDBMHash();
            hash.Append("Car");
            hash.Append(1.5f);
            int first = hash.Hash();

            hash.Reset();
            hash.Append(1.5f);
            hash.Append("Car");
            Assert.NotEqual(first, hash.Hash());

            hash.Reset();
            hash.Append("Car");
            hash.Append(1.5f);
            Assert.Equal(first, hash.Hash());
        }

        [Fact]
        public void GenericTransform_InverseTransformPointUndoesTransformPoint()
        {
            GenericTransform transform = new GenericTransform(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0), new Vector3(2, 2, 2));

            Vector3 world = transform.TransformPoint(new Vector3(0, 0, 1));
            Assert.Equal(3.0f, world.x, 4);
            Assert.Equal(3.0f, world.z, 4);

            Vector3 local = transform.InverseTransformPoint(world);
            Assert.Equal(0.0f, local.x, 4);
            Assert.Equal(1.0f, local.z, 4);
        }

        [Fact]
        public void QuaternionHelper_GivesTheLocalRotationBetweenTwoOrientationsInRadians()
        {
            Quaternion from = Quaternion.Euler(0, 30, 0);
            Quaternion to = Quaternion.Euler(0, 120, 0);

            Quaternion between;
            QuaternionHelper.calculateOrientationBetweenQuaternions(from, to, out between);
            Vector3 axis;
            float angle;
            QuaternionHelper.convertQuaternionToAxisAndAngle(between, out axis, out angle);

            Assert.Equal(Mathf.PI * 0.5f, angle, 4);
            Assert.Equal(1.0f, axis.y, 4);
        }
    }
}
