/*
 * Per-entity attack hitboxes. Body-part box colliders are registered by part type and disabled on
 * Awake, and at most one part is active at a time. Each CheckHitsForCurrentFrame call overlaps the
 * active box against the HitBox layer and reports each collider from another root once per
 * activation. DisableAllHitboxes ends the activation and forgets the targets already hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.HitBoxes
{
    public class EntityHitBoxes : MonoBehaviour
    {
        [Serializable]
        public struct HitBoxPartCollider
        {
            public HitBoxPartType PartType;
            public BoxCollider Collider;
        }

        [SerializeField] private HitBoxPartCollider[] bodyParts;

        private readonly Dictionary<HitBoxPartType, BoxCollider> _colliderMap = new();
        /// <summary>
        /// Fixed buffer, so one query reports at most 8 colliders.
        /// </summary>
        private readonly Collider[] _hitResults = new Collider[8];
        private readonly HashSet<GameObject> _alreadyHitTargets = new();

        private LayerMask _hitBoxLayerMask;
        private HitBoxPartType? _activePart;

        private void Awake()
        {
            foreach (var hitBoxPart in bodyParts)
            {
                hitBoxPart.Collider.enabled = false;
                // A repeated part type overwrites the earlier collider.
                _colliderMap[hitBoxPart.PartType] = hitBoxPart.Collider;
            }

            _hitBoxLayerMask = LayerMask.GetMask("HitBox");
        }

        public void EnableHitbox(HitBoxPartType part)
        {
            // Enabling the part that is already active does nothing, so calling this every tick
            // keeps the hit record intact.
            if (_activePart == part)
                return;

            DisableAllHitboxes();
            _activePart = part;

            if (_colliderMap.TryGetValue(part, out var c))
            {
                c.enabled = true;
            }
        }

        public void DisableAllHitboxes()
        {
            if (_activePart.HasValue && _colliderMap.TryGetValue(_activePart.Value, out var c))
            {
                c.enabled = false;
            }

            _activePart = null;
            _alreadyHitTargets.Clear();
        }

        public void CheckHitsForCurrentFrame(Action<Collider> onNewTargetHit)
        {
            if (!_activePart.HasValue) return;

            BoxCollider c = _colliderMap[_activePart.Value];
            
            Transform colliderTransform = c.transform;
            Vector3 worldCenter = colliderTransform.TransformPoint(c.center);
            // Half extents in world scale: size (1,2,1) with lossy scale (2,1,1) gives (1,1,0.5).
            Vector3 halfExtents = Vector3.Scale(c.size * 0.5f, colliderTransform.lossyScale);

            int hits = Physics.OverlapBoxNonAlloc(
                worldCenter,
                halfExtents,
                _hitResults,
                colliderTransform.rotation,
                _hitBoxLayerMask,
                QueryTriggerInteraction.Collide);

            for (int i = 0; i < hits; i++)
            {
                Collider hitCollider = _hitResults[i];
                
                // Colliders under the same root transform as this entity are skipped, so an entity
                // never hits itself.
                if (hitCollider.transform.root == transform.root)
                    continue;

                // HashSet.Add returns false for a target already hit since the last
                // DisableAllHitboxes.
                if (!_alreadyHitTargets.Add(hitCollider.gameObject))
                    continue;

                onNewTargetHit?.Invoke(hitCollider);
            }
        }
    }
}
