/*
 * Saves a GameObject as the count of its components that have a registered ES2Type, followed by
 * each one's type hash and that type's own data. Reading resolves each hash back to an ES2Type and
 * reads into the matching component, adding the component when it is absent.
 */
using UnityEngine;
using System.Collections.Generic;

// This is an example of an ES2Type. It can be used as a reference to create your own...
public sealed class ES2_GameObject : ES2Type
{
	public ES2_GameObject() : base(typeof(GameObject)){}
	
	public override void Write(object data, ES2Writer writer)
	{
		var go = (GameObject)data;

		var goComponents = go.GetComponents(typeof(Component));

		var writeComponents = new List<Component>();
		// Components without an ES2Type are dropped here so the written count matches the entries
		// that follow.
		for(int i = 0; i < goComponents.Length; i++)
		{
			if(ES2TypeManager.GetES2Type(goComponents[i].GetType()) != null)
				writeComponents.Add(goComponents[i]);
		}

		writer.Write(writeComponents.Count);
		for(int i = 0; i < writeComponents.Count; i++)
		{
			var component = writeComponents[i];
			var es2Type = ES2TypeManager.GetES2Type(component.GetType());
			writer.Write(es2Type.hash);
			es2Type.Write(component, writer);
		}
	}
	
	public override void Read(ES2Reader reader, object obj)
	{
		var go = (GameObject)obj;
		var properties = reader.Read<int>();
		
		for(int i = 0; i < properties; i++)
		{
			var es2Type = ES2TypeManager.GetES2Type(reader.Read<int>());
            var c = go.GetComponent(es2Type.type);
            if(c == null)
                c = go.AddComponent(es2Type.type);
            
            es2Type.Read(reader, c);
        }
		
	}
	
	public override object Read(ES2Reader reader)
	{
		var go = new GameObject();
		Read(reader, go);
		return go;
	}
}
