/*
 * Copies the slider alpha into the material's _Color every frame, in edit mode too, so the change
 * reaches everything using that material.
 */
using UnityEngine;

[ ExecuteInEditMode ]
public class LogoAlpha : MonoBehaviour
{
	private static readonly int kShaderColor	= Shader.PropertyToID( "_Color" );

	[ SerializeField, Range( 0.0f, 1.0f ) ]
	private float		_alpha			= 0.0f;

	[ SerializeField ] private Material	_targetMaterial	= null;


	protected void Update()
	{
		if( _targetMaterial == null )
		{
			return;
		}

		Color	c	= _targetMaterial.GetColor( kShaderColor );
		c.a			= _alpha;
		_targetMaterial.SetColor( kShaderColor, c );
	}
}
