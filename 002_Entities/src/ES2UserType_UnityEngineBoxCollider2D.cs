/*
 * Saves and restores a BoxCollider2D as ten positional values: size, edge radius, auto-tiling,
 * density, trigger and effector/composite flags, offset, enabled and hide flags.
 */
using UnityEngine;

public class ES2UserType_UnityEngineBoxCollider2D : ES2Type
{
	public ES2UserType_UnityEngineBoxCollider2D() : base(typeof(BoxCollider2D)){}
	
	public override void Write(object obj, ES2Writer writer)
	{
		var pc = (BoxCollider2D)obj;
		
		writer.Write(pc.size);
		writer.Write(pc.edgeRadius);
		writer.Write(pc.autoTiling);
		writer.Write(pc.density);
		writer.Write(pc.isTrigger);
		writer.Write(pc.usedByEffector);
		writer.Write(pc.usedByComposite);
		writer.Write(pc.offset);
		writer.Write(pc.enabled);
		writer.Write(pc.hideFlags);
	}
	
	/// <summary>
	/// Obtains the target through GetOrCreate, then fills it with the field-by-field Read.
	/// </summary>
	public override object Read(ES2Reader reader)
	{
	    var result = GetOrCreate<BoxCollider2D>();
            Read(reader, result);
            return result;
	}

	/// <summary>
	/// Must read in exactly the order Write wrote, since values carry no names.
	/// </summary>
	public override void Read(ES2Reader reader, object c)
    {
        var pc = (BoxCollider2D)c;

			pc.size = reader.Read<Vector2>();
			pc.edgeRadius = reader.Read<float>();
			pc.autoTiling = reader.Read<bool>();
			pc.density = reader.Read<float>();
			pc.isTrigger = reader.Read<bool>();
			pc.usedByEffector = reader.Read<bool>();
			pc.usedByComposite = reader.Read<bool>();
			pc.offset = reader.Read<Vector2>();
			pc.enabled = reader.Read<bool>();
			pc.hideFlags = reader.Read<HideFlags>();
    }

}
