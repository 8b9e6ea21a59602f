// Stand-in for the Carthage engine, which is not to be had: a camera that orbits a target point.
using System;
using Carthage.Types;
using Microsoft.Xna.Framework;

namespace Carthage.Graphics
{
    public class OrbitCamera
    {
        readonly CarthageEngine carthage;

        /// <summary>Where the camera is headed: its target point, yaw and pitch.</summary>
        public PosData3D Location;
        /// <summary>Where the camera is now; with SmoothMode it eases toward Location.</summary>
        public PosData3D CurrentLocation;
        public float Distance, CurrentDistance;
        /// <summary>The share of the way to Location that is covered each millisecond.</summary>
        public float moveSpeed = 0.01f;
        public bool SmoothMode;
        public float NearPlane = 1, FarPlane = 1000;
        public float minDistance = 1, maxDistance = 1000;
        public float minPitch = 0, maxPitch = MathHelper.ToRadians(85);
        public Matrix projection, view;
        public Vector3 UpVector = Vector3.Up;

        public OrbitCamera(CarthageEngine carthage, PosData3D location, float distance)
        {
            this.carthage = carthage;
            Location = location;
            CurrentLocation = new PosData3D(location.Position, location.Yaw, location.Pitch, location.Roll);
            Distance = CurrentDistance = distance;
            RecalcPMatrix();
            UpdateView();
        }

        public void RecalcPMatrix()
        {
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, carthage.Device.Viewport.AspectRatio, NearPlane, FarPlane);
        }

        public void AddYaw(float amount)
        {
            Location.Yaw += amount;
        }

        public void AddPitch(float amount)
        {
            Location.Pitch = MathHelper.Clamp(Location.Pitch + amount, minPitch, maxPitch);
        }

        public void AddPosition(Vector3 amount)
        {
            Location.Position += amount;
        }

        public void AddDistance(float amount)
        {
            Distance = MathHelper.Clamp(Distance + amount, minDistance, maxDistance);
        }

        public void SetY(float y)
        {
            Location.Position.Y = y;
        }

        public void Update(GameTime gameTime)
        {
            float share = SmoothMode ? 1 - (float)Math.Pow(1 - moveSpeed, gameTime.ElapsedGameTime.TotalMilliseconds) : 1;
            CurrentLocation.Position = Vector3.Lerp(CurrentLocation.Position, Location.Position, share);
            CurrentLocation.Yaw = MathHelper.Lerp(CurrentLocation.Yaw, Location.Yaw, share);
            CurrentLocation.Pitch = MathHelper.Lerp(CurrentLocation.Pitch, Location.Pitch, share);
            CurrentDistance = MathHelper.Lerp(CurrentDistance, Distance, share);
            UpdateView();
        }

        /// <summary>The eye: behind the target by the yaw (yaw 0 looks along -X), above it by the pitch.</summary>
        public Vector3 GetLensPosition()
        {
            float yaw = CurrentLocation.Yaw, pitch = CurrentLocation.Pitch;
            Vector3 back = new Vector3((float)(Math.Cos(yaw) * Math.Cos(pitch)), (float)Math.Sin(pitch), (float)(Math.Sin(yaw) * Math.Cos(pitch)));
            return CurrentLocation.Position + back * CurrentDistance;
        }

        void UpdateView()
        {
            view = Matrix.CreateLookAt(GetLensPosition(), CurrentLocation.Position, UpVector);
        }
    }
}
