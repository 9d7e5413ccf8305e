using UnityEngine;
using UnityEngine.UI;

public class SkyboxChanger : MonoBehaviour
{
    public Material[] Skyboxes;
    private Dropdown _dropdown;

    public void Awake()
    {
        _dropdown = GetComponent<Dropdown>();
    }

    public void ChangeSkybox()
    {
        // Dropdown option order must match the Skyboxes array order.
        RenderSettings.skybox = Skyboxes[ _dropdown.value ];
    }
}
