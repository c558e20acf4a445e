using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;

namespace Isolation
{
    // Name tag and posed silhouette built for a player.
    internal static class Visuals
    {
        /// <summary>
        /// This flag is shared by both canvas fallback paths and is never reset, so only the first
        /// fallback is logged.
        /// </summary>
        private static bool _cloneFailedLogged;

        // ---- head height / name tag ----

        public static float HeadHeight(PlayerControllerB pc)
        {
            try
            {
                if (pc != null && pc.usernameBillboard != null)
                {
                    float h = pc.usernameBillboard.position.y - pc.transform.position.y;
                    // Only heights strictly between 1.2 and 4 are trusted. Anything else, or any
                    // exception, falls back to 2.4.
                    if (h > 1.2f && h < 4f) return h;
                }
            }
            catch
            {
            }

            return 2.4f;
        }

        // The player's username as the game displays it: prefer the billboard's own
        // TMP text, else the plain property.
        private static string Label(PlayerControllerB pc)
        {
            TextMeshProUGUI billboard = pc.usernameBillboardText;

            if (billboard != null && !string.IsNullOrEmpty(billboard.text))
            {
                return billboard.text;
            }

            // Never returns null, so the tag text is at least an empty string.
            return pc.playerUsername ?? "";
        }

        // Builds a local name tag: a world-space clone of the game's own username canvas,
        // stripped down to its canvas, text and graphic components. Falls back to a plain
        // TextMeshPro copy (BuildTmp) when the canvas can't be cloned.
        public static GameObject BuildNameTag(PlayerControllerB pc, out Fader fader)
        {
            fader = null;

            if (pc == null) return null;

            string label = Label(pc);
            // Leaves fader null when cloning fails; BuildTmp then sets it.
            GameObject tag = CloneCanvas(pc, label, out fader);

            if (tag == null)
            {
                tag = BuildTmp(pc, label, out fader);
            }

            return tag;
        }

        private static GameObject CloneCanvas(PlayerControllerB pc, string label, out Fader fader)
        {
            fader = null;
            Canvas source = pc.usernameCanvas;

            if (source == null) return null;

            // A canvas carrying network components is not cloned — use the plain-text copy then.
            if (source.GetComponentInChildren<NetworkObject>(true) != null ||
                source.GetComponentInChildren<NetworkBehaviour>(true) != null)
            {
                if (!_cloneFailedLogged)
                {
                    _cloneFailedLogged = true;
                    Plugin.Debug("Name tag: username canvas has network components; using a plain text copy");
                }

                return null;
            }

            // Creating the holder inactive makes the clone inactive as well, so the cloned
            // components never run Awake or OnEnable before the unwanted ones are stripped.
            GameObject holder = new GameObject("IsolationTagHolder");
            holder.SetActive(false);

            GameObject clone = null;

            try
            {
                clone = UnityEngine.Object.Instantiate(source.gameObject, holder.transform, false);
                Component[] all = clone.GetComponentsInChildren<Component>(true);

                // Two passes: a component another one depends on can only go once its dependents are gone.
                for (int pass = 0; pass < 2; pass++)
                {
                    foreach (Component c in all)
                    {
                        // Components destroyed in the first pass compare equal to null afterwards,
                        // so the second pass skips them.
                        if (c == null || Keep(c)) continue;

                        try
                        {
                            // DestroyImmediate removes the component right away, before the clone
                            // is activated. If a removal throws because another component still
                            // depends on it, the error is swallowed and the second pass tries
                            // again.
                            UnityEngine.Object.DestroyImmediate(c);
                        }
                        catch
                        {
                        }
                    }
                }

                clone.name = "IsolationTag";
                clone.transform.SetParent(null, false);

                // Detached at the source canvas's world scale, unrotated.
                clone.transform.localScale = source.transform.lossyScale;
                clone.transform.rotation = Quaternion.identity;

                foreach (CanvasGroup cg in clone.GetComponentsInChildren<CanvasGroup>(true))
                {
                    cg.alpha = 1f;
                }

                foreach (Canvas cv in clone.GetComponentsInChildren<Canvas>(true))
                {
                    cv.enabled = true;
                }

                TMP_Text text = clone.GetComponentInChildren<TMP_Text>(true);

                if (text != null)
                {
                    text.text = label;
                    text.enabled = true;
                    text.gameObject.SetActive(true);
                }

                CanvasGroup group = clone.GetComponent<CanvasGroup>() ?? clone.AddComponent<CanvasGroup>();
                group.interactable = false;
                group.blocksRaycasts = false;

                fader = new Fader { Group = group, Text = text };
                // The clone is activated only after stripping and the alpha and text reset are
                // done.
                clone.SetActive(true);

                return clone;
            }
            catch (Exception ex)
            {
                if (!_cloneFailedLogged)
                {
                    _cloneFailedLogged = true;
                    Plugin.Debug("Name tag: canvas copy failed (" + ex.Message + "); using a plain text copy");
                }

                if (clone != null)
                {
                    UnityEngine.Object.Destroy(clone);
                }

                return null;
            }
            finally
            {
                // The holder is always destroyed. On success the clone was already detached at
                // SetParent(null), so it survives. On failure the clone is still under the holder
                // and is removed with it.
                UnityEngine.Object.Destroy(holder);
            }
        }

        // What survives on a tag clone: transforms, canvases, scalers, canvas groups,
        // uGUI text/graphics and layout components — everything else goes.
        private static bool Keep(Component c)
        {
            return c is Transform
                || c is Canvas
                || c is CanvasRenderer
                || c is UnityEngine.UI.CanvasScaler
                || c is CanvasGroup
                || c is TMP_Text
                || c is UnityEngine.UI.Graphic
                || c is TMP_SubMeshUI
                || c is UnityEngine.UI.LayoutGroup
                || c is UnityEngine.UI.ContentSizeFitter;
        }

        private static GameObject BuildTmp(PlayerControllerB pc, string label, out Fader fader)
        {
            GameObject tag = new GameObject("IsolationTag");

            TextMeshPro text = tag.AddComponent<TextMeshPro>();
            TextMeshProUGUI src = pc.usernameBillboardText;

            text.text = label;
            text.alignment = TextAlignmentOptions.Center;
            text.enableWordWrapping = false;
            text.rectTransform.sizeDelta = new Vector2(10f, 2f);

            Color baseColor = Color.white;

            if (src != null)
            {
                // Same font the game's own tags use.
                if (src.font != null) text.font = src.font;
                if (src.fontSharedMaterial != null) text.fontSharedMaterial = src.fontSharedMaterial;

                baseColor = src.color;

                // Convert the billboard's font size to world units via its scale.
                float scale = src.transform.lossyScale.y;
                // For example, a font size of 6 at a lossy scale of 0.01 gives 6 × 0.01 × 10 =
                // 0.6. The result is clamped to the range 0.5 to 20.
                text.fontSize = Mathf.Clamp(src.fontSize * scale * 10f, 0.5f, 20f);
            }
            else
            {
                text.fontSize = 2.5f;
            }

            text.color = baseColor;

            // Same layer as the game's username canvas.
            if (pc.usernameCanvas != null)
            {
                tag.layer = pc.usernameCanvas.gameObject.layer;
            }

            MeshRenderer mr = tag.GetComponent<MeshRenderer>();

            if (mr != null)
            {
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }

            // Group stays null here, so Set fades through the text colour.
            fader = new Fader { Text = text, BaseColor = baseColor };

            return tag;
        }

        // A name tag that can be faded: a CanvasGroup for canvas clones, or the
        // TMP's own alpha for the floating-text fallback.
        internal sealed class Fader
        {
            public CanvasGroup Group;
            public TMP_Text Text;
            public Color BaseColor;

            public float Alpha { get; private set; }

            public void Set(float a)
            {
                Alpha = Mathf.Clamp01(a);

                if (Group != null)
                {
                    Group.alpha = Alpha;
                }
                else if (Text != null)
                {
                    Color c = BaseColor;
                    // Alpha multiplies the base colour's own alpha. A base alpha of 0.8 at Alpha
                    // 0.5 gives 0.4.
                    c.a = BaseColor.a * Alpha;
                    Text.color = c;
                }
            }
        }

        // ---- posed silhouette ----

        // One per player: a baked snapshot of their skinned mesh, reused until their suit
        // changes. Consumers place the same mesh at a given feet position and yaw.
        private static readonly Dictionary<PlayerControllerB, Bake> Bakes =
            new Dictionary<PlayerControllerB, Bake>();

        // Null when no bake is cached and the player is crouching, climbing, in a special
        // animation, dead or caught by an enemy.
        public static Bake GetBake(PlayerControllerB pc)
        {
            if (pc == null || pc.thisPlayerModel == null) return null;

            Bake bake;
            Bakes.TryGetValue(pc, out bake);

            // A cached bake is reused whatever the player's current pose. It is rebuilt only when
            // its mesh is gone or the suit ID has changed.
            if (bake != null && bake.Mesh != null && bake.Suit == pc.currentSuitID)
            {
                return bake;
            }

            // These pose checks only gate taking a new bake. If the suit changed while the player
            // is crouching, null is returned and the old bake stays cached.
            if (pc.isCrouching || pc.isClimbingLadder || pc.inSpecialInteractAnimation ||
                pc.isPlayerDead || pc.inAnimationWithEnemy != null)
            {
                return null;
            }

            SkinnedMeshRenderer smr = pc.thisPlayerModel;
            Mesh mesh = new Mesh { name = "IsolationBake" };
            // Passing true bakes the renderer's scale into the vertices, which is why Rel and the
            // silhouette use unit scale.
            smr.BakeMesh(mesh, true);

            // An empty bake is thrown away, and any previous cached bake is left as it was.
            if (mesh.vertexCount == 0)
            {
                UnityEngine.Object.Destroy(mesh);
                return null;
            }

            // The old mesh is destroyed only after a non-empty replacement exists.
            if (bake != null && bake.Mesh != null) UnityEngine.Object.Destroy(bake.Mesh);

            Transform t = pc.transform;
            bake = new Bake
            {
                Mesh = mesh,
                Mats = (Material[])smr.sharedMaterials.Clone(),
                Suit = pc.currentSuitID,
                Layer = smr.gameObject.layer,

                // The model's pose relative to the player's transform.
                Rel = t.worldToLocalMatrix * Matrix4x4.TRS(
                    smr.transform.position, smr.transform.rotation, Vector3.one),
            };

            Bakes[pc] = bake;

            return bake;
        }

        public static GameObject BuildSilhouette(Bake b, Vector3 feet, Quaternion yaw)
        {
            if (b == null || b.Mesh == null) return null;

            // This places the model's offset relative to the player at the given feet and yaw.
            // Column 3 of the result is the world position.
            Matrix4x4 m = Matrix4x4.TRS(feet, yaw, Vector3.one) * b.Rel;

            GameObject go = new GameObject("IsolationFigure") { layer = b.Layer };
            go.transform.SetPositionAndRotation(m.GetColumn(3), m.rotation);

            go.AddComponent<MeshFilter>().sharedMesh = b.Mesh;

            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            // Every silhouette built from this bake shares its mesh and material array. Destroying
            // the mesh on a rebake or in ClearDay blanks all of those silhouettes at once.
            mr.sharedMaterials = b.Mats;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            // The silhouette receives shadows but never casts them.
            mr.receiveShadows = true;
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;

            return go;
        }

        /// <summary>
        /// Call this only once no silhouette still needs its mesh, because the shared meshes are
        /// destroyed here.
        /// </summary>
        public static void ClearDay()
        {
            foreach (Bake b in Bakes.Values)
            {
                if (b != null && b.Mesh != null) UnityEngine.Object.Destroy(b.Mesh);
            }

            Bakes.Clear();
        }

        internal sealed class Bake
        {
            public Mesh Mesh;
            public Material[] Mats;
            public int Suit;
            public int Layer;
            public Matrix4x4 Rel;
        }
    }
}
