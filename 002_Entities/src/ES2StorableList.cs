/*
 * Serializes List<T> through the reader's and writer's list methods; the two-argument Read fills a
 * list the caller supplies.
 */
using System.Collections.Generic;
using UnityEngine;

public class ES2StorableList<T> : ES2Type where T : class 
{
    public ES2StorableList() : base(typeof(List<T>))
    {}
	
	public override object Read(ES2Reader reader)
	{
		return reader.ReadList<T>();
	}

    public override  void Read(ES2Reader reader, object obj)
    {
        reader.ReadList<T>((List<T>)obj);
    }
	
	public override void Write(object obj, ES2Writer writer)
	{
		writer.Write((List<T>)obj);
	}
}
