/*
 * Moves a marker object to follow whatever SelectionManager selects, and colours it by whether
 * anything is selected. Assigning SelectedObject runs SetSelectedObject. That method detaches the
 * marker from a previous Attach target, reads the new object's Selectable type, attaches or
 * positions the marker, and then sets the colour. LateUpdate keeps the marker in place each frame:
 * it follows Default targets by their transform plus the offsets, follows Floor targets by a
 * downward raycast near SelectedPosition, and leaves Attach targets to the Attachments component.
 */
using UnityEngine;

/// <summary>
/// Selection marker brush
/// 
/// It follows objects in position when selection is on
/// </summary>
[AddComponentMenu("Welvidex/Input/SelectionMarker")]
public class SelectionMarker : MonoBehaviour
{
    // Selection position offset
    public Vector3 DefaultPosOffset = new Vector3(0f, 0f, 0.0f);

    // Selection rotation offset
    public Vector3 DefaultRotOffset = new Vector3(0f, 0f, 0.0f);

    // Selected object
    private GameObject mSelectedObject;
    public GameObject SelectedObject {
        get { return mSelectedObject; }
        set { SetSelectedObject(value); }
    }

    // Selected position
    public Vector3 SelectedPosition {
        get; set;
    }

    private Selectable mSelectable;
    /// <summary>
    /// This stays Default when the selected object has no Selectable component.
    /// </summary>
    private Selectable.Type mSelectableType;

    void LateUpdate ()
    {
        // Update selected position if any
        if (mSelectedObject != null) {
            switch (mSelectableType) {
            case Selectable.Type.Default:
                SetDefaultPosition();
                break;

            case Selectable.Type.Floor:
                // The ray starts 1 unit above SelectedPosition and runs for 2 units, so it finds
                // the collider surface within 1 unit above or below that point; with a y of 3, it
                // spans from y 4 down to y 2.
                Ray floorRay = new Ray(SelectedPosition + new Vector3(0f, 1.0f, 0f), new Vector3(0f, -1.0f, 0f));
                RaycastHit hit;
                if (mSelectedObject.collider.Raycast(floorRay, out hit, 2f)) {
                    transform.position = hit.point;
                }
                else {
                    // Falls back to the stored point when the ray misses the selected object's
                    // collider.
                    transform.position = SelectedPosition;
                }
                break;
            }
        }
    }

    private void SetDefaultPosition() {
        transform.position = mSelectedObject.transform.position + DefaultPosOffset;
        // The rotation offset is applied in the object's local frame, after the object's own
        // rotation.
        transform.rotation = mSelectedObject.transform.rotation * Quaternion.Euler(DefaultRotOffset);
    }

    private void SetSelectedObject(GameObject obj) {
        if (mSelectedObject != obj) {
            // This checks the old object's type, before it is overwritten below, so the old
            // attachment can be undone.
            if (mSelectedObject != null && mSelectableType == Selectable.Type.Attach)
            {
                Attachments attachments = mSelectedObject.GetComponent<Attachments>();
                if (attachments != null)
                {
                    attachments.RemoveObject(gameObject);
                }
            }

            mSelectedObject = obj;
            // The type is reset before the lookup so that objects lacking Selectable are followed
            // as Default.
            mSelectableType = Selectable.Type.Default;
            if (obj != null)
            {
                mSelectable = obj.GetComponent<Selectable>();
                if (mSelectable != null)
                {
                    mSelectableType = mSelectable.SelectionType;
                }

                switch (mSelectableType)
                {
                    case Selectable.Type.Attach:
                        Attachments attachments = obj.GetComponent<Attachments>();
                        if (attachments != null)
                        {
                            attachments.AttachObject(gameObject);
                        }
                        break;

                    case Selectable.Type.Floor:
                        break;

                    default:
                        SetDefaultPosition();
                        break;
                }
            }
            else
            {
                mSelectable = null;
            }
        }

        // Highlight if something is selected
        MeshRenderer mr = (MeshRenderer)renderer;
        // The colour update runs even when the object did not change, so the colour always matches
        // the current selection.
        if (mr) {
            if (mSelectedObject) {
                mr.material.color = Color.green;
            } else {
                mr.material.color = Color.yellow;
            }
        }
    }
} // SelectionMarker
