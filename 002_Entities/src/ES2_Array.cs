/// <summary>
/// Serializes T[] by handing the whole array to the writer's and reader's array methods.
/// </summary>
public class ES2_Array<T> : ES2Type
{
	public ES2_Array() : base(typeof(T[])){}
	
	public override object Read(ES2Reader reader)
	{
		return reader.ReadArray<T>();
	}
	
	public override void Write(object obj, ES2Writer writer)
	{
		writer.Write((T[])obj);
	}
}
