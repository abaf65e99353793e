/*
 * Saves and restores a SpriteRenderer's settings as a fixed sequence of 21 values: draw and tile
 * mode, size, color, flips, mask interaction, enabled, shadow and lightmap data, motion vectors,
 * probe usage, sorting layer and order, and hide flags. The sprite asset itself is not among them.
 */
using UnityEngine;
using UnityEngine.Rendering;
public class ES2UserType_UnityEngineSpriteRenderer : ES2Type
{
	public ES2UserType_UnityEngineSpriteRenderer() : base(typeof(SpriteRenderer)){}
	
	/// <summary>
	/// Each value is written without a name, so Read must pull the same types in the same order;
	/// the two lists are kept line for line alike.
	/// </summary>
	public override void Write(object obj, ES2Writer writer)
	{
		var pc = (SpriteRenderer)obj;
		
		writer.Write(pc.drawMode);
		writer.Write(pc.size);
		writer.Write(pc.adaptiveModeThreshold);
		writer.Write(pc.tileMode);
		writer.Write(pc.color);
		writer.Write(pc.flipX);
		writer.Write(pc.flipY);
		writer.Write(pc.maskInteraction);
		writer.Write(pc.enabled);
		writer.Write(pc.shadowCastingMode);
		writer.Write(pc.receiveShadows);
		writer.Write(pc.lightmapIndex);
		writer.Write(pc.realtimeLightmapIndex);
		writer.Write(pc.lightmapScaleOffset);
		writer.Write(pc.motionVectorGenerationMode);
		writer.Write(pc.realtimeLightmapScaleOffset);
		writer.Write(pc.lightProbeUsage);
		writer.Write(pc.reflectionProbeUsage);
		writer.Write(pc.sortingLayerID);
		writer.Write(pc.sortingOrder);
		writer.Write(pc.hideFlags);
	}
	
	/// <summary>
	/// Obtains the renderer via GetOrCreate and then applies the stored settings to it.
	/// </summary>
	public override object Read(ES2Reader reader)
	{
	    var result = GetOrCreate<SpriteRenderer>();
            Read(reader, result);
            return result;
	}

	/// <summary>
	/// Order and types mirror Write; reading one value as a different type shifts every value after
	/// it.
	/// </summary>
	public override void Read(ES2Reader reader, object c)
    {
        var pc = (SpriteRenderer)c;

			pc.drawMode = reader.Read<SpriteDrawMode>();
			pc.size = reader.Read<Vector2>();
			pc.adaptiveModeThreshold = reader.Read<float>();
			pc.tileMode = reader.Read<SpriteTileMode>();
			pc.color = reader.Read<Color>();
			pc.flipX = reader.Read<bool>();
			pc.flipY = reader.Read<bool>();
			pc.maskInteraction = reader.Read<SpriteMaskInteraction>();
			pc.enabled = reader.Read<bool>();
			pc.shadowCastingMode = reader.Read<ShadowCastingMode>();
			pc.receiveShadows = reader.Read<bool>();
			pc.lightmapIndex = reader.Read<int>();
			pc.realtimeLightmapIndex = reader.Read<int>();
			pc.lightmapScaleOffset = reader.Read<Vector4>();
			pc.motionVectorGenerationMode = reader.Read<MotionVectorGenerationMode>();
			pc.realtimeLightmapScaleOffset = reader.Read<Vector4>();
			pc.lightProbeUsage = reader.Read<LightProbeUsage>();
			pc.reflectionProbeUsage = reader.Read<ReflectionProbeUsage>();
			pc.sortingLayerID = reader.Read<int>();
			pc.sortingOrder = reader.Read<int>();
			pc.hideFlags = reader.Read<HideFlags>();
			
    }

}
