// Stand-in for UnityEngine.Rigidbody, ForceMode and RigidbodyConstraints (engine stand-in): velocities, gravity, drag, forces and torque, moved by PhysicsWorld.Simulate each fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotation = 112
    }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();

        internal Vector3 vel, angVel;
        Vector3 accel, dv, angAccel, dw; // gathered since the last step
        internal bool sleeping;
        internal float stillTime;
        bool kinematic, comSet;
        Vector3 com;

        public Rigidbody() { all.Add(this); }

        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }

        public Vector3 velocity { get { return vel; } set { vel = value; WakeUp(); } }
        public Vector3 angularVelocity { get { return angVel; } set { angVel = value; WakeUp(); } }
        public bool isKinematic { get { return kinematic; } set { if (kinematic != value) { kinematic = value; WakeUp(); } } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; WakeUp(); } }
        public Vector3 centerOfMass
        {
            get { return comSet ? com : Quaternion.Inverse(transform.rotation) * (WorldCenterOfMass() - transform.position); }
            set { com = value; comSet = true; }
        }

        /// <summary>
        /// Moves the body at once, the same as setting position; Unity instead applies MovePosition
        /// during the next physics step, so the move happens over that step.
        /// </summary>
        public void MovePosition(Vector3 position) { this.position = position; }
        public bool IsSleeping() { return sleeping; }
        public void WakeUp() { sleeping = false; stillTime = 0f; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            Gather(ref accel, ref dv, force, mode, Vector3.one / mass);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Gather(ref angAccel, ref dw, torque, mode, mode == ForceMode.Force || mode == ForceMode.Impulse ? InverseInertia() : Vector3.one);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - WorldCenterOfMass(), force), mode);
        }

        // Force and Acceleration act over the step; Impulse and VelocityChange at once. Force and Impulse divide by mass (or inertia).
        void Gather(ref Vector3 continuous, ref Vector3 instant, Vector3 v, ForceMode mode, Vector3 inverseMass)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) v = Vector3.Scale(v, inverseMass);
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) continuous += v; else instant += v;
            if (v != Vector3.zero) WakeUp();
        }

        internal bool Live { get { return !destroyed && !gameObject.destroyed && gameObject.activeInHierarchy && !gameObject.IsPrefab; } }

        // Centre and union of the boxes of this body's own colliders (volume-weighted centre).
        void Shape(out Vector3 center, out PhysicsBox union)
        {
            center = Vector3.zero; union = PhysicsBox.Around(transform.position, Vector3.zero);
            float total = 0f;
            foreach (var c in gameObject.GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.attachedRigidbody != this) continue;
                var b = c.WorldBox();
                var s = b.max - b.min;
                float v = s.x * s.y * s.z + 1e-6f;
                union = total == 0f ? b : union.Union(b);
                center += b.center * v; total += v;
            }
            center = total > 0f ? center / total : transform.position;
        }

        internal Vector3 WorldCenterOfMass()
        {
            if (comSet) return transform.position + transform.rotation * com;
            Shape(out Vector3 c, out _);
            return c;
        }

        /// <summary>
        /// Inertia here is that of a solid box over the union of the colliders' world-axis boxes,
        /// applied per world axis; Unity uses the body's inertiaTensor and inertiaTensorRotation.
        /// </summary>
        Vector3 InverseInertia()
        {
            Shape(out _, out PhysicsBox b);
            var s = b.max - b.min;
            var i = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
            return new Vector3(1f / Math.Max(i.x, 1e-6f), 1f / Math.Max(i.y, 1e-6f), 1f / Math.Max(i.z, 1e-6f));
        }

        Vector3 Free(Vector3 v, int firstFlag)
        {
            for (int k = 0; k < 3; k++) if (((int)constraints & (firstFlag << k)) != 0) v[k] = 0f;
            return v;
        }

        // One step: move by the current velocities, then gravity, forces and drag change them (as the game's own Trajectory.Step predicts).
        internal void Integrate(float dt)
        {
            // Position moves before the velocity changes, so a force first shows in position one
            // step later; Unity's physics updates velocity first and then moves by the new
            // velocity.
            if (!kinematic && !sleeping)
            {
                Vector3 v = Free(vel, 2), w = Free(angVel, 16);
                if (v != Vector3.zero) transform.position += v * dt;
                if (w.sqrMagnitude > 0f)
                {
                    var q = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized);
                    var cm = WorldCenterOfMass();
                    transform.position = cm + q * (transform.position - cm);
                    transform.rotation = q * transform.rotation;
                }
                if (useGravity) v += Physics.gravity * dt;
                v = (v + accel * dt + dv) * Math.Max(0f, 1f - drag * dt);
                w = (w + angAccel * dt + dw) * Math.Max(0f, 1f - angularDrag * dt);
                if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
                vel = Free(v, 2); angVel = Free(w, 16);
            }
            accel = dv = angAccel = dw = Vector3.zero;
        }

        internal int FreeAxes { get { return ~((int)constraints >> 1) & 7; } }
    }
}
