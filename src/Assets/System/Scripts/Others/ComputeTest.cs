/*
 * Shows the graphics device name, its shader level and the result of ComputeSupport's compute
 * check in a UI text when the scene starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComputeTest : MonoBehaviour {

    public Text text;

	void Start () {
        string outStr = System.String.Empty;
        string resultStr = "Graphics Device: " + SystemInfo.graphicsDeviceName + "\r\n";
        resultStr += "Shader Level: " + SystemInfo.graphicsShaderLevel + "\r\n";
        
        // Both branches append the raw output so that a failure shows its values.
        if (ComputeSupport.runCheckPass(out outStr) == true) {
            resultStr += "Compute Run: correct\r\n";
            resultStr += "Result: " + outStr;
        } else {
            resultStr += "Compute Run: incorrect\r\n";
            resultStr += "Result: " + outStr;
        }

        text.text = resultStr;
	}

}
