/// <summary>
/// A display of one item in an AbstractHoriztonalDataScroll.
/// </summary>
public interface IDataScrollDisplay<T>
{
	void Setup( int index, T data );
	void SetLayout( float width, float height );
}
