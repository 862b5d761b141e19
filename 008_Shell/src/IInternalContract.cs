/// <summary>Marker named by <see cref="ITypedSequenceCursor{T}"/>.</summary>
interface IInternalContract
{
}
