/*
 * A straight trajectory keeps a given direction and distance, with a at 0. Aimed at a point, it
 * measures from start to target: (0,3,4) from the origin gives distance 5 and direction z of 4/5 =
 * 0.8. Equal start and target give a zero direction.
 */
using Client.Game.Trajectories;
using UnityEngine;
using Xunit;

namespace Client.Tests.Game {
	public class TrajectoryTests {
		[Fact]
		public void StraightBulletsFlyAlongTheDirectionOrToTheTarget() {
			var calculator = new TrajectoryCalculator(TrajectoryType.Straight);
			var shot = calculator.GetTrajectory(new Vector3(1, 0, 0), Vector3.forward, 50f);
			Assert.Equal(50f, shot.distance);
			Assert.Equal(Vector3.forward, shot.direction);
			Assert.Equal(0f, shot.a);

			var aimed = calculator.GetTrajectory(Vector3.zero, new Vector3(0, 3, 4));
			Assert.Equal(5f, aimed.distance, 4);
			Assert.Equal(0.8f, aimed.direction.z, 4);
			Assert.Equal(Vector3.zero, calculator.GetTrajectory(Vector3.one, Vector3.one).direction);
		}
	}
}
