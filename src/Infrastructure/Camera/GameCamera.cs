/*
 * Config asset that holds the projection, clipping, rendering and clear settings CameraFactory
 * copies onto the new camera.
 */
using Alchemy.Inspector;
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Infrastructure.Camera
{
    [CreateAssetMenu(fileName = "GameCamera", menuName = "Configs/Camera/CameraConfig")]
    [Config("Configs/Camera/CameraConfig")]
    public class GameCamera : ScriptableObject
    {
        public bool Orthographic;
        /// <summary>
        /// The inspector shows the size only in orthographic mode and the field of view otherwise,
        /// though both stay serialized.
        /// </summary>
        [ShowIf("Orthographic")]
        public float OthographicSize;
        [HideIf("Orthographic")]
        public float FieldOfView;
        public float NearClip;
        public float FarClip;
        public bool PostProcessing;
        public bool RenderShadows;
        public CameraClearFlags ClearFlags;
        public Color Color;
    }
}
