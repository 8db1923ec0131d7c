using UnityEngine;
using UnityEngine.UI;
using SpectrumVisualization;

public class MenuSummoner : MonoBehaviour {
}
