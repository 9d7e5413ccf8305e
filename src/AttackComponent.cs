/*
 * Decides whether an owner is close enough to attack an opponent by measuring to a spot offset
 * from the opponent, not to the opponent itself. attackPattern picks the offset from
 * attackLocations, and getAttackPosition also serves as the movement destination.
 */
using UnityEngine;

using System.Collections.Generic;

public class AttackComponent : MonoBehaviour
{

    public float range;
    public int attackPattern;

    public List<Vector2> attackLocations;

    public void Start()
    {
        // An unset or empty list gets one zero offset, so pattern 0 then aims at the opponent's
        // own position.
        if(attackLocations == null || attackLocations.Count == 0) {
            attackLocations = new List<Vector2>();

            attackLocations.Add(new Vector2(0, 0));

        }
    }

    public bool isInRange(GameObject opponent)
    {
        return isInRange(gameObject, opponent);
    }

    public bool isInRange(GameObject self, GameObject opponent)
    {
            return getDistanceToPlayer(self.transform, opponent.transform) < range;
    }

    private float getDistanceToPlayer(Transform selfTransform, Transform opponentTransform)
    {
        return getDirectionTo(selfTransform, opponentTransform).magnitude;
    }

    private Vector3 getDirectionTo(Transform selfTransform, Transform opponentTransform)
    {
        Vector3 directionToPlayer = getAttackPosition(opponentTransform) - selfTransform.position;
        // Height is dropped, so range is measured on the ground plane only.
        directionToPlayer.y = 0;
        return directionToPlayer;
    }

    public Vector3 getAttackPosition(GameObject opponent)
    {
        return getAttackPosition(opponent.transform);
    }

    public Vector3 getAttackPosition(Transform opponentTransform)
    {
        // attackPattern must be a valid index. The offset's y moves along world z: an opponent at
        // (5, 0, 3) with offset (2, -1) gives (7, 0, 2).
        Vector2 attackLocation = attackLocations[attackPattern];
        Vector3 attackPosition = opponentTransform.position;

        attackPosition.z += attackLocation.y;
        attackPosition.x += attackLocation.x;

        return attackPosition;
    }
}
