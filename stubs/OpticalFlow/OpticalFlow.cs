// Stand-in for the OpticalFlow package: the flow between frames of a camera with no image is zero.
using UnityEngine;

namespace OpticalFlow
{
    public class OpticalFlow : MonoBehaviour
    {
        public RenderTexture Flow { get; private set; }

        public void Calculate(RenderTexture source)
        {
            if (Flow == null && source != null) Flow = new RenderTexture(source.width, source.height, 0);
        }
    }
}
