using UnityEngine;

/// <summary>
/// Both Unity callbacks have empty bodies, so this component has no behaviour of its own.
/// </summary>
public class FlyReturn : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
