/*
 * A temporary component added to a chest to make it glow and, optionally, show floating text.
 * Flash adds the component or reuses an existing one, then sets a deadline. Update highlights
 * through WearNTear each frame and destroys the component once the deadline passes, and OnDestroy
 * removes the label with it. LateUpdate keeps the label on the face of the chest that turns toward
 * the camera.
 */
using UnityEngine;

namespace SmartChest.UI
{
    public class ChestHighlight : MonoBehaviour
    {
        private WearNTear _wnt;
        private float _until;
        private GameObject _labelGo;
        private TextMesh _label;
        private Bounds _bounds;
        private bool _hasBounds;

        /// <summary>
        /// A repeated call resets the deadline to now plus seconds; it does not add to the time
        /// left. Null or empty text keeps any existing label.
        /// </summary>
        public static void Flash(Container container, float seconds, string text)
        {
            if (container == null) return;
            var comp = container.gameObject.GetComponent<ChestHighlight>();
            if (comp == null) comp = container.gameObject.AddComponent<ChestHighlight>();
            comp._until = Time.time + seconds;
            comp.SetText(text);
        }

        public static void ClearAll()
        {
            // Setting the deadline to zero makes each component destroy itself on its next Update
            // instead of being destroyed here.
            foreach (ChestHighlight h in Object.FindObjectsOfType<ChestHighlight>())
                h._until = 0f;
        }

        private void Awake()
        {
            _wnt = GetComponent<WearNTear>();
            // Falls back to a parent WearNTear. With neither, the component keeps its label but
            // shows no glow.
            if (_wnt == null) _wnt = GetComponentInParent<WearNTear>();
            ComputeBounds();
        }

        private void ComputeBounds()
        {
            // The bounds are in world space and computed once in Awake, so they do not follow a
            // chest that moves later.
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
            {
                // Only mesh renderers count, so other renderer types do not widen the bounds.
                if (r is not MeshRenderer && r is not SkinnedMeshRenderer) continue;
                if (!_hasBounds) { _bounds = r.bounds; _hasBounds = true; }
                else _bounds.Encapsulate(r.bounds);
            }
        }

        private void SetText(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (_labelGo == null)
            {
                _labelGo = new GameObject("SmartChestSearchLabel");
                _labelGo.transform.SetParent(transform, false);
                _label = _labelGo.AddComponent<TextMesh>();
                _label.richText = true;
                _label.fontSize = 40;
                // A large font size with a small character size keeps the text sharp while it
                // stays small in the world.
                _label.characterSize = 0.03f;
                _label.anchor = TextAnchor.MiddleCenter;
                _label.alignment = TextAlignment.Center;
                _label.color = new Color(1f, 1f, 0.4f);
                Font font = Jotunn.Managers.GUIManager.Instance?.AveriaSerifBold;
                if (font != null)
                {
                    _label.font = font;
                    MeshRenderer mr = _labelGo.GetComponent<MeshRenderer>();
                    // Uses the font's own material so the glyphs render with that font's texture.
                    if (mr != null) mr.material = font.material;
                }
            }
            _label.text = text;
        }

        private void Update()
        {
            if (Time.time > _until) { Destroy(this); return; }
            if (_wnt != null) _wnt.Highlight();
        }

        // Place le texte sur la face du coffre tournée vers la caméra et l'oriente comme elle.
        private void LateUpdate()
        {
            if (_labelGo == null || GameCamera.instance == null) return;

            Transform cam = GameCamera.instance.transform;
            // With no mesh bounds, the pivot falls back to 0.5 m above the object's origin.
            Vector3 pivot = _hasBounds ? _bounds.center : transform.position + Vector3.up * 0.5f;
            Vector3 toCam = cam.position - pivot;
            toCam.y = 0f;
            // The flattened direction vanishes when the camera is straight above the pivot, so the
            // reversed camera forward is used instead.
            if (toCam.sqrMagnitude < 0.0001f) toCam = -cam.forward;
            Vector3 dir = toCam.normalized;

            // Distance du centre à la surface la plus proche dans la direction de la caméra.
            float surface = 0.5f;
            // The ray starts 10 m out toward the camera and points back at the centre, so the hit
            // distance t gives the surface distance. For a half-width of 0.8, t = 9.2 and surface
            // = 0.8.
            if (_hasBounds && _bounds.IntersectRay(new Ray(pivot + dir * 10f, -dir), out float t))
                surface = 10f - t;

            _labelGo.transform.position = pivot + dir * (surface + 0.05f);
            // Copying the camera rotation keeps the text facing the screen.
            _labelGo.transform.rotation = cam.rotation;
        }

        private void OnDestroy()
        {
            if (_labelGo != null) Object.Destroy(_labelGo);
        }
    }
}
