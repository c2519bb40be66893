using UnityEngine;

namespace Client.Game.Vehicle
{
	/// <summary>
	/// A car on the map: its body, seats (seat 1 is the driver's), headlights, health and the
	/// driver's controls, which push it along and turn it.
	/// </summary>
	internal class Vehicle
	{
		internal class Seat
		{
			internal int id;
			/// <summary>
			/// The avatar sitting here; 0 when the seat is free.
			/// </summary>
			internal int avatarId;
			internal Transform transform;
			internal Transform exitTransform;
		}

		private const float Acceleration = 10f;
		private const float SteeringSpeed = 90f;
		private const float FullSteeringSpeed = 5f;

		internal readonly int Id;
		internal readonly GameObject gameObject;
		internal readonly Rigidbody rigidBody;
		internal readonly GameObject headlights;
		internal readonly VehicleControls controls = new VehicleControls();
		internal int health;
		private readonly Seat[] seats;

		internal Vehicle(int id, Vector3 position, Quaternion rotation, int health)
		{
			Id = id;
			this.health = health;
			gameObject = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Vehicles/Vehicle"), position, rotation);
			rigidBody = gameObject.GetComponent<Rigidbody>();
			headlights = gameObject.transform.Find("Headlights").gameObject;
			headlights.SetActive(false);
			Transform seatsRoot = gameObject.transform.Find("Seats");
			seats = new Seat[seatsRoot.childCount];
			for (int i = 0; i < seats.Length; i++)
			{
				Transform seat = seatsRoot.GetChild(i);
				seats[i] = new Seat { id = i + 1, transform = seat, exitTransform = seat.Find("Exit") };
			}
		}

		internal bool Destroyed { get; private set; }

		internal int DriverId => seats[0].avatarId;

		internal Seat GetSeat(int seatId)
		{
			return seats[seatId - 1];
		}

		internal Seat TryGetEmptySeat()
		{
			foreach (Seat seat in seats)
			{
				if (seat.avatarId == 0)
				{
					return seat;
				}
			}
			return null;
		}

		/// <summary>
		/// Drives by the controls: the throttle speeds it up along its heading, and the steering
		/// turns it in proportion to its speed, full turn from FullSteeringSpeed up.
		/// </summary>
		internal void Drive()
		{
			Vector3 forward = gameObject.transform.forward;
			rigidBody.AddForce(forward * controls.throttle * Acceleration, ForceMode.Acceleration);
			float speed = Vector3.Dot(rigidBody.velocity, forward);
			gameObject.transform.Rotate(0f, controls.steering * SteeringSpeed * Time.deltaTime * Mathf.Clamp(speed / FullSteeringSpeed, -1f, 1f), 0f);
			rigidBody.velocity = gameObject.transform.forward * speed;
		}

		/// <summary>
		/// The wreck stays where it burned; its lights go out and it no longer drives.
		/// </summary>
		internal void Destroy()
		{
			Destroyed = true;
			health = 0;
			headlights.SetActive(false);
			controls.throttle = 0f;
			controls.steering = 0f;
			rigidBody.velocity = Vector3.zero;
		}
	}
}
