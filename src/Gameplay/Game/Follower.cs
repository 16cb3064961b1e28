/*
 * Moves this object each frame a fixed fraction of the way toward a target point, and holds still
 * once within minFollowDistance. A player-camera instance chases the first target directly and
 * registers itself as the shared static instance in Start. Any other instance chases the average
 * of all targets plus offset, clamped by the enabled bounds. Callers can change the target list,
 * or replace the first target and snap position via Reset.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BravoVio.StackEyes.Gameplay.Game {
  public class Follower : MonoBehaviour {
    [Header("Following")]
    [SerializeField]
    List<Transform> targets;
    [SerializeField]
    Vector3 offset;
    [SerializeField]
    float minFollowDistance;
    [SerializeField]
    public float maxDistance = 20f;
    [SerializeField, Range(0f, 1f)]  
    float distanceRatio;
    [SerializeField]
    bool isPlayerCamera;
    [Header("Constraints")]
    [SerializeField]
    public bool ConstrainTop;
    [SerializeField]
    public bool ConstrainLeft;
    [SerializeField]
    public bool ConstrainRight;
    [SerializeField]
    public bool ConstrainBottom;
    [SerializeField]
    public float Top;
    [SerializeField]
    public float Left;
    [SerializeField]
    public float Right;
    [SerializeField]
    public float Bottom;
    /// <summary>
    /// Shared reference, set only by a player-camera instance in Start; it stays null until then.
    /// </summary>
    static Follower follower;
    public void AddTarget(Transform target) {
      targets.Add(target);
    }
    public void RemoveTarget(Transform target) {
      targets.Remove(target);
    }
    public static Follower GetInstance() {
      return follower;
    }
    private void Start() {
      if (isPlayerCamera) {
        follower = this;
      }
    }
    public void Reset(Vector3 newPosition, Transform player) {
      // Overwrites the first slot, so the list must already hold at least one target.
      targets[0] = player;
      transform.position = newPosition;
    }
    void Update() {
      UpdatePosition();
    }
    void UpdatePosition() {
      Vector3 targetPosition;
      if (!isPlayerCamera) {
        targetPosition = CalculateTargetPosition();
      }
      else {
        targetPosition = targets[0].position;
      }
      Vector3 distance = targetPosition - transform.position;
      if (distance.magnitude > minFollowDistance) {
        // For example, with distanceRatio 0.1 and a gap of 10 units, this frame moves 1 unit and
        // leaves 9.
        transform.position += distance * distanceRatio;
      }
    }
    Vector3 CalculateTargetPosition() {
      Vector3 targetPosition = Vector3.zero;
      foreach (Transform target in targets) {
        targetPosition += target.position;
      }
      // Averages the target positions, so targets at x=0 and x=4 give x=2 before the offset is
      // added.
      targetPosition /= targets.Count;
      targetPosition += offset;
      // Each bound clamps one axis independently, after the offset has been applied.
      if (!isPlayerCamera && ConstrainTop && targetPosition.y > Top) {
        targetPosition = new Vector3(targetPosition.x, Top, targetPosition.z);
      }
      if (!isPlayerCamera && ConstrainLeft && targetPosition.x < Left) {
        targetPosition = new Vector3(Left, targetPosition.y, targetPosition.z);
      }
      if (!isPlayerCamera && ConstrainRight && targetPosition.x > Right) {
        targetPosition = new Vector3(Right, targetPosition.y, targetPosition.z);
      }
      if (!isPlayerCamera && ConstrainBottom && targetPosition.y < Bottom) {
        targetPosition = new Vector3(targetPosition.x, Bottom, targetPosition.z);
      }
      return targetPosition;
    }
  }

}
