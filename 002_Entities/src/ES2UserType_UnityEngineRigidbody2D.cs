/*
 * Saves and restores a Rigidbody2D's state as a positional sequence covering pose, velocities,
 * mass properties, drag, gravity scale, body type and kinematic flags, constraints, simulation,
 * interpolation, sleep and collision settings. Write fixes the order and Read(reader, c) consumes
 * the same sequence. Read(reader) first obtains a body via GetOrCreate.
 */
using UnityEngine;
public class ES2UserType_UnityEngineRigidbody2D : ES2Type
{
	public ES2UserType_UnityEngineRigidbody2D() : base(typeof(Rigidbody2D)){}
	
	/// <summary>
	/// Keep this order in step with the field-by-field Read; a new property has to be added at the
	/// same position in both.
	/// </summary>
	public override void Write(object obj, ES2Writer writer)
	{
		var pc = (Rigidbody2D)obj;
		
		writer.Write(pc.position);
		writer.Write(pc.rotation);
		writer.Write(pc.velocity);
		writer.Write(pc.angularVelocity);
		writer.Write(pc.useAutoMass);
		writer.Write(pc.mass);
		writer.Write(pc.centerOfMass);
		writer.Write(pc.inertia);
		writer.Write(pc.drag);
		writer.Write(pc.angularDrag);
		writer.Write(pc.gravityScale);
		writer.Write(pc.bodyType);
		writer.Write(pc.useFullKinematicContacts);
		writer.Write(pc.isKinematic);
		writer.Write(pc.freezeRotation);
		writer.Write(pc.constraints);
		writer.Write(pc.simulated);
		writer.Write(pc.interpolation);
		writer.Write(pc.sleepMode);
		writer.Write(pc.collisionDetectionMode);
		writer.Write(pc.hideFlags);
    	
		}
	
	public override object Read(ES2Reader reader)
	{
	    var result = GetOrCreate<Rigidbody2D>();
            Read(reader, result);
            return result;
	}

	/// <summary>
	/// Read order follows Write; bodyType is assigned after isKinematic. Some of these properties affect each other in Unity, so
	/// reordering can change the restored state.
	/// </summary>
	public override void Read(ES2Reader reader, object c)
    {
        var pc = (Rigidbody2D)c;

			pc.position = reader.Read<Vector2>();
			pc.rotation = reader.Read<float>();
			pc.velocity = reader.Read<Vector2>();
			pc.angularVelocity = reader.Read<float>();
			pc.useAutoMass = reader.Read<bool>();
			pc.mass = reader.Read<float>();
			pc.centerOfMass = reader.Read<Vector2>();
			pc.inertia = reader.Read<float>();
			pc.drag = reader.Read<float>();
			pc.angularDrag = reader.Read<float>();
			pc.gravityScale = reader.Read<float>();
			// Taken into a local at its stream position and applied only after isKinematic, so the
			// stored body type is the last of the two to be set.
			var bodyType = reader.Read<RigidbodyType2D>();
			pc.useFullKinematicContacts = reader.Read<bool>();
			pc.isKinematic = reader.Read<bool>();
			pc.bodyType = bodyType;
			pc.freezeRotation = reader.Read<bool>();
			pc.constraints = reader.Read<RigidbodyConstraints2D>();
			pc.simulated = reader.Read<bool>();
			pc.interpolation = reader.Read<RigidbodyInterpolation2D>();
			pc.sleepMode = reader.Read<RigidbodySleepMode2D>();
			pc.collisionDetectionMode = reader.Read<CollisionDetectionMode2D>();
			pc.hideFlags = reader.Read<HideFlags>();
			

    }

}
