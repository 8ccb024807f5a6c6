/*
 * Marks a trigger area that detects enemies, anything carrying EnemyHealth, and can shove them
 * back out with physics forces. Start fetches the required Collider2D and makes it a trigger, and
 * the trigger callbacks react to enemies from then on. When pushing is enabled, entering starts a
 * coroutine that pushes once per physics step for up to two seconds, and staying pushes every step
 * as well. Both paths use the same force routine, which aims away from the area's centre. Gizmo
 * methods draw the area's shape, and public methods change the rules at runtime or test whether a
 * point lies inside.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class SafeArea : MonoBehaviour
{
    [Header("Safe Area Settings")]
    [SerializeField] private bool visualizeInEditor = true;
    /// <summary>
    /// Alpha 0.2 keeps the filled gizmo translucent so scene objects stay visible through it.
    /// </summary>
    [SerializeField] private Color safeAreaColor = new Color(0, 1, 0, 0.2f);
    [SerializeField] private bool showDebugMessages = false;

    [Header("Safe Area Rules")]
    [SerializeField] private bool blockEnemyEntry = true;
    /// <summary>
    /// Used as the size of a continuous force each physics step. Only SetPushForce clamps it, so a
    /// negative inspector value would pull enemies inward.
    /// </summary>
    [SerializeField] private float pushForce = 10f;
    [SerializeField] private bool pushEnemiesOut = false;

    /// <summary>
    /// Assigned in Start, so until then ContainsPosition returns false and neither gizmo method
    /// draws anything.
    /// </summary>
    private Collider2D safeAreaCollider;

    private void Start()
    {
        safeAreaCollider = GetComponent<Collider2D>();
        
        // Make sure the collider is set to be a trigger
        if (safeAreaCollider != null)
        {
            // A trigger lets bodies pass through and raises the OnTrigger callbacks below, instead
            // of colliding solidly.
            safeAreaCollider.isTrigger = true;
        }
        else
        {
            Debug.LogError($"SafeArea on {gameObject.name} requires a Collider2D component!");
        }

        if (showDebugMessages)
            Debug.Log($"SafeArea {gameObject.name} initialized - Block Entry: {blockEnemyEntry}, Push Out: {pushEnemiesOut}");
    }

    /// <summary>
    /// An enemy is recognised only when EnemyHealth sits on the same GameObject as the entering
    /// collider. Child colliders of an enemy do not match.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Check if the entering object is an enemy
        if (other.GetComponent<EnemyHealth>() != null)
        {
            if (showDebugMessages)
                Debug.Log($"Enemy {other.gameObject.name} entered safe area {gameObject.name}");

            if (pushEnemiesOut)
            {
                // Starts one coroutine per entry, which runs alongside the pushes from
                // OnTriggerStay2D, so an entering enemy can be pushed twice in one step.
                StartCoroutine(PushEnemyOut(other));
            }
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Continuously check if enemies try to stay in the safe area
        if (other.GetComponent<EnemyHealth>() != null && pushEnemiesOut)
        {
            // Keeps pushing enemies that stay inside, including ones that entered while pushing
            // was off and it was switched on later.
            PushEnemyOutImmediate(other);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<EnemyHealth>() != null && showDebugMessages)
        {
            Debug.Log($"Enemy {other.gameObject.name} exited safe area {gameObject.name}");
        }
    }

    private System.Collections.IEnumerator PushEnemyOut(Collider2D enemyCollider)
    {
        float pushTime = 0f;
        // At the default fixed timestep of 0.02 s, this caps the loop at 100 steps.
        float maxPushTime = 2f; // Prevent infinite pushing

        // Unity's null check also catches a destroyed collider. The overlap test uses axis-aligned
        // bounds, so a circle can count as overlapping near its box corners.
        while (pushTime < maxPushTime && enemyCollider != null && 
               safeAreaCollider.bounds.Intersects(enemyCollider.bounds))
        {
            PushEnemyOutImmediate(enemyCollider);
            pushTime += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
    }

    private void PushEnemyOutImmediate(Collider2D enemyCollider)
    {
        if (enemyCollider == null) return;

        // Get the enemy's rigidbody
        Rigidbody2D enemyRb = enemyCollider.GetComponent<Rigidbody2D>();
        // Enemies without a Rigidbody2D cannot take force and are skipped silently.
        if (enemyRb == null) return;

        // Calculate direction away from safe area center
        Vector2 pushDirection = (enemyCollider.transform.position - transform.position).normalized;
        
        // If enemy is at the center, push in a random direction
        if (pushDirection.magnitude < 0.1f)
        {
            // Normalising a zero difference yields a zero vector, so this branch runs only when
            // the enemy's pivot coincides with the centre. The difference is normalised in 3D
            // before z is dropped, so a z offset shortens the push. Example: enemy at (3,4), area
            // at (0,0), gives direction (0.6,0.8) and, with force 10, a force of (6,8).
            pushDirection = Random.insideUnitCircle.normalized;
        }

        // Apply force
        enemyRb.AddForce(pushDirection * pushForce, ForceMode2D.Force);

        if (showDebugMessages)
            Debug.Log($"Pushing {enemyCollider.gameObject.name} out of safe area in direction {pushDirection}");
    }

    // Public methods for external control
    public bool IsBlockingEnemyEntry() => blockEnemyEntry;
    public void SetBlockEnemyEntry(bool block) => blockEnemyEntry = block;
    
    public bool IsPushingEnemiesOut() => pushEnemiesOut;
    public void SetPushEnemiesOut(bool push) => pushEnemiesOut = push;
    
    /// <summary>
    /// Negative input becomes 0, so -5 disables pushing rather than pulling.
    /// </summary>
    public void SetPushForce(float force) => pushForce = Mathf.Max(0, force);

    // Utility method to check if a position is within the safe area
    public bool ContainsPosition(Vector2 position)
    {
        if (safeAreaCollider == null) return false;
        // Tests the collider's axis-aligned bounds, so the corners of a rotated box or of a
        // circle's enclosing square count as inside.
        return safeAreaCollider.bounds.Contains(position);
    }

    // Visualization for editor
    private void OnDrawGizmos()
    {
        if (visualizeInEditor && safeAreaCollider != null)
        {
            Gizmos.color = safeAreaColor;
            
            // Draw the collider shape
            if (safeAreaCollider is BoxCollider2D boxCollider)
            {
                // The TRS matrix lets the local offset and size follow the object's position,
                // rotation and scale.
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
                Gizmos.DrawCube(boxCollider.offset, boxCollider.size);
            }
            else if (safeAreaCollider is CircleCollider2D circleCollider)
            {
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
                Gizmos.DrawSphere(circleCollider.offset, circleCollider.radius);
            }
            else
            {
                // For other collider types, draw a simple box
                Gizmos.matrix = Matrix4x4.identity;
                // Other collider shapes get only a fixed unit cube at the object's position, not
                // their real outline.
                Gizmos.DrawCube(transform.position, Vector3.one);
            }
        }
    }

    // Also draw when selected for better visibility
    private void OnDrawGizmosSelected()
    {
        // Ignores visualizeInEditor and always uses opaque green wireframes, and draws nothing for
        // other collider types.
        if (safeAreaCollider != null)
        {
            Gizmos.color = Color.green;
            
            if (safeAreaCollider is BoxCollider2D boxCollider)
            {
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
                Gizmos.DrawWireCube(boxCollider.offset, boxCollider.size);
            }
            else if (safeAreaCollider is CircleCollider2D circleCollider)
            {
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
                Gizmos.DrawWireSphere(circleCollider.offset, circleCollider.radius);
            }
        }
    }
}
