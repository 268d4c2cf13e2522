/// <summary>
/// Marks an AssetReference field with the type of asset it refers to.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class AssetReferenceAttribute : System.Attribute {
	private readonly System.Type type;

	public AssetReferenceAttribute(System.Type type) {
		this.type = type;
	}
}
