/*
 * Asset holding the values that UIFactory.LoadConfigs copies onto the gameplay canvas it builds.
 */
using UnityEngine;
using Code.Infrastructure.Generators;

namespace Code.Infrastructure.UI
{
	[CreateAssetMenu(fileName = "CanvasSettings", menuName = "Configs/UI/CanvasSettings")] 
	[Config("Configs/UI/CanvasSettings", false, false)]
	public class CanvasSettings : ScriptableObject
	{
		public RenderMode RenderMode;
		public int OrderInLayer;
		public UnityEngine.UI.CanvasScaler.ScaleMode ScaleMode;
		/// <summary>
		/// Combined with ReferenceResolutionY into the CanvasScaler's reference resolution.
		/// </summary>
		public int ReferenceResolutionX;
		public int ReferenceResolutionY;
		public float PlaneDistance;
	}
}
