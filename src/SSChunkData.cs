/// <summary>
/// Generic chunk of saved data; named only in AOTDummy so AOT compilers generate its instances.
/// </summary>
public class SSChunkData<T>
{
}
