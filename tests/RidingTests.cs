/*
 * Mounts a player on the vehicle template and checks how player input becomes vehicle orders, body
 * movement and leg and wing bone transforms. Ride builds each scene on a fresh load, optionally
 * through a temporary mod that sets FlyEnable false on the vehicle. Input replaces the player's
 * whole input record, which the following updates act on. Cam, Bone and Same come from
 * CreatureModelTests through the static using, and bones are read only after p.Draw has run.
 */
using System;
using Engine;
using Game;
using GameEntitySystem;
using Mod;
using Xunit;
using static Tests.CreatureModelTests;

namespace Tests
{
    public class RidingTests
    {
        /// <summary>
        /// The vehicle starts at (0,10,0) with the player one unit above; mount attaches the rider,
        /// and standing sets StandingOnValue to 2, which the fold rows in WingsFlapAndFrontLegsFold
        /// turn off.
        /// </summary>
        static (Project, Entity, Entity) Ride(bool mount = true, bool standing = true, bool flyEnable = true)
        {
            if (flyEnable) TestHost.Load();
            else TestHost.Load(TestHost.TempMod("t.xdb", "<Database><Folder Name='StarCreatures'><EntityTemplate Name='OptimusPrime_Vehicle'>"
                + "<Component Name='ComponentVehicle'><Parameter Name='FlyEnable' Value='false'/></Component></EntityTemplate></Folder></Database>"));
            Project p = GameManager.LoadProject(0f);
            Entity v = TestHost.Spawn(p, "OptimusPrime_Vehicle", new Vector3(0, 10, 0));
            Entity pl = TestHost.Spawn(p, "Player", new Vector3(0, 11, 0));
            if (mount) pl.FindComponent<ComponentRider>().Mount = v.FindComponent<ComponentMount>();
            if (standing) v.FindComponent<ComponentBody>().StandingOnValue = 2;
            return (p, pl, v);
        }

        static void Input(Entity pl, float x, float y, float z, bool jump = false) =>
            pl.FindComponent<ComponentInput>().PlayerInput = new PlayerInput { Move = new Vector3(x, y, z), Jump = jump, Look = new Vector2(0.3f, 0.4f) };

        [Fact]
        public void ForwardInputDrivesTheMountedVehicle()
        {
            var (p, pl, v) = Ride();
            // Drawing before and after a second of forward input lets Bone compare the leg
            // transform of two frames; z input 1 must carry the vehicle past z -4.
            p.Draw(Cam);
            Matrix leg = Bone(v, "Leg1");
            Input(pl, 0, 0, 1);
            TestHost.Run(p, 1f);
            p.Draw(Cam);
            Assert.True(v.FindComponent<ComponentBody>().Position.Z < -4f);
            Assert.True(v.FindComponent<ComponentStarComboModel>().MovementAnimationPhase > 1f);
            Assert.False(Same(leg, Bone(v, "Leg1")));
        }

        [Fact]
        public void VehicleLeftByItsRiderComesToRest()
        {
            var (p, pl, v) = Ride();
            var body = v.FindComponent<ComponentBody>();
            Input(pl, 1, 0, 1);
            TestHost.Run(p, 0.5f);
            pl.FindComponent<ComponentRider>().Mount = null;
            // One update lets the dismount take effect; after that the position and rotation must
            // stay exactly equal for another 0.5 s, while the ride has already taken the vehicle
            // past z -1.
            p.Update(0.05f);
            (Vector3, Quaternion) at = (body.Position, body.Rotation);
            TestHost.Run(p, 0.5f);
            Assert.Equal(at, (body.Position, body.Rotation));
            Assert.True(at.Item1.Z < -1f);
        }

        [Theory]
        [InlineData(1f, 0f, false, 0f, false, 0)]
        [InlineData(0f, 1f, false, 0f, true, 1)]
        [InlineData(0f, 0f, true, 0.5f, false, 1)]
        [InlineData(0f, 0f, false, 0.5f, false, 1)]
        public void InputMapsToVehicleOrders(float mx, float my, bool jump, float locoJump, bool flip, int rise)
        {
            var (p, pl, v) = Ride();
            var loco = pl.FindComponent<ComponentLocomotion>();
            var body = v.FindComponent<ComponentBody>();
            Input(pl, mx, my, 0, jump);
            SettingsManager.FlipVerticalAxis = flip;
            try
            {
                for (int i = 0; i < 10; i++) { loco.JumpOrder = locoJump; p.Update(0.05f); }
            }
            finally { SettingsManager.FlipVerticalAxis = false; }
            var c = v.FindComponent<ComponentVehicle>();
            Assert.Equal((mx, 0f, new Vector3(0, my, 0), Math.Max(jump ? 1f : 0f, locoJump)), (c.TurnOrder, c.MoveOrder, c.FlyOrder.Value, c.JumpOrder));
            Assert.Equal(new Vector2(0.3f, flip ? -0.4f : 0.4f), loco.LookOrder);
            // Yaw sign is opposite to the turn input: mx 1 must leave a negative yaw.
            Assert.Equal(-Math.Sign(mx), Math.Sign(body.Rotation.ToYawPitchRoll().X));
            Assert.Equal(rise, Math.Sign(body.Position.Y - 10f));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("OptimusPrime_Saddled")]
        public void NothingForwardedOffAVehicle(string mount)
        {
            // With no mount, or a mount on a different creature, vehicle orders stay zero with
            // FlyOrder null, the player's look order stays zero and the vehicle stays at (0,10,0).
            var (p, pl, v) = Ride(mount: false);
            if (mount != null) pl.FindComponent<ComponentRider>().Mount = TestHost.Spawn(p, mount, new Vector3(9, 0, 0)).FindComponent<ComponentMount>();
            Input(pl, 1, 1, 1, true);
            TestHost.Run(p, 0.5f);
            var c = v.FindComponent<ComponentVehicle>();
            Assert.Equal((0f, 0f, 0f, false), (c.TurnOrder, c.MoveOrder, c.JumpOrder, c.FlyOrder.HasValue));
            Assert.Equal(Vector2.Zero, pl.FindComponent<ComponentLocomotion>().LookOrder);
            Assert.Equal(new Vector3(0, 10, 0), v.FindComponent<ComponentBody>().Position);
        }

        // Wings: k times FlyPhase; front legs: folded 80° or one turn per unit of walk phase.
        [Theory]
        [InlineData(false, 0f, 0f, true, true, 0f, false)]
        [InlineData(true, 0f, 0f, true, true, 1f, false)]
        [InlineData(true, 1f, 0f, true, true, 3f, false)]
        [InlineData(true, -1f, 0f, true, true, -3f, false)]
        [InlineData(true, 0f, 1f, false, true, 3f, true)]
        [InlineData(true, 1f, -1f, false, true, 0f, true)]
        [InlineData(true, 0f, 1f, false, false, 3f, false)]
        public void WingsFlapAndFrontLegsFold(bool mount, float mz, float my, bool standing, bool flyEnable, float k, bool fold)
        {
            // By row: no rider gives k 0 and an idle rider 1; walking forward or back gives 3 or
            // -3; off the ground with vertical input the front legs fold, with k 3 when rising and
            // 0 when falling while moving forward; with flying disabled the legs stay unfolded and
            // k is still 3.
            var (p, pl, v) = Ride(mount, standing, flyEnable);
            Input(pl, 0, my, mz);
            TestHost.Run(p, 0.3f);
            p.Draw(Cam);
            var m = v.FindComponent<ComponentStarComboModel>();
            Assert.Equal(Math.Sign(mz), Math.Sign(m.MovementAnimationPhase));
            // With flying disabled the height must not change whatever the vertical input.
            Assert.Equal(flyEnable ? Math.Sign(my) : 0, Math.Sign(v.FindComponent<ComponentBody>().Position.Y - 10f));
            Assert.True(Same(Matrix.CreateRotationY(k * m.FlyPhase * 2f * MathF.PI), Bone(v, "Wing1")));
            Assert.True(Same(Matrix.CreateRotationX(fold ? -MathUtils.DegToRad(80f) : -2f * MathF.PI * m.MovementAnimationPhase), Bone(v, "Leg1")));
        }
    }
}
