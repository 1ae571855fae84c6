/*
 * Minimap: InitTexture builds a 32 by 32 point-filtered texture on a quad with a collider and
 * fills it through UpdateMap. UpdateMap recolours only cells flagged bInvalidateMinimap and
 * uploads the texture only when one was flagged. OnCommand toggles between a small corner view,
 * anchored by the handedness setting, and an enlarged centred view, redrawing and laying out the
 * parent again after each toggle.
 */
using System;

using UnityEngine;
using QualeVel;

namespace QualeVel
{
    class MinimapControl : ViewControl
    {
        public Texture2D MapTexture;
        public Vector3 OriginalOffset;
        public float _Scale;
        /// <summary>
        /// True while the enlarged centred view is shown.
        /// </summary>
        bool bBig = false;

        public MinimapControl(Vector3 _Offset, float Scale = 1f)
        {
            this.Anchor = ViewControlAnchor.TopRight;
            // Left handedness moves the map to the top-left corner.
            if (Rules.GetHandedness() == "Left")
            {
                this.Anchor = ViewControlAnchor.TopLeft;
            }
            this._Scale = Scale;
            this.OriginalOffset = _Offset;
            this.Offset = _Offset;
        }
        public void InitTexture()
        {
            MapTexture = new Texture2D(32, 32);
            MapTexture.filterMode = FilterMode.Point;
            MapTexture.wrapMode = TextureWrapMode.Clamp;

            // The object's name contains "Minimap", the text OnCommand matches. A MeshCollider
            // sharing the quad mesh is added for hit testing.
            GameObject map = new GameObject("Minimap");
            map.AddComponent<MeshRenderer>();
            map.AddComponent<MeshFilter>();
            map.GetComponent<MeshFilter>().mesh = Geometry.CreateQuadMesh(64f * _Scale);
            map.GetComponent<MeshRenderer>().material.shader = Shader.Find("Unlit/UnlitWithAlphaAdditive");
            map.GetComponent<MeshRenderer>().material.mainTexture = MapTexture;
            map.name = "Command-Minimap";
            map.tag = "nouitween";

            map.AddComponent<MeshCollider>().sharedMesh = map.GetComponent<MeshFilter>().sharedMesh;

            this.AddElement("MapMesh", map);

            this.Width = 32 * _Scale;
            this.Height = 32 * _Scale;

            // Clears the texture to fully transparent dark grey before the first draw; these
            // writes reach the screen only when UpdateMap applies the texture.
            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    MapTexture.SetPixel(x, y, new Color(.15f, .15f, .15f, 0));
                }
            }
            UpdateMap();
        }

        public override void Create()
        {
            this.InitTexture();
        }
        public override bool OnCommand(string ID)
        {
            // Any command ID containing "Minimap" toggles the size; other commands are declined by
            // returning false.
            if (ID.Contains("Minimap"))
            {
                if (bBig == false)
                {
                    // Enlarged view: the quad is scaled 4 times and centred at offset (32, 32)
                    // with z -100.
                    this.Elements["MapMesh"].transform.localScale = new Vector3(4f, 4f, 1f);
                    this.Anchor = ViewControlAnchor.MidCenter;
                    this.Offset = new Vector3(32, 32, -100f);
                }
                else
                {
                    // Small view restores the scale, local position, handedness anchor and the
                    // constructor's offset.
                    this.Elements["MapMesh"].transform.localScale = new Vector3(1f,1f,1f);
                    this.Elements["MapMesh"].transform.localPosition = new Vector3(0f, 0, 0f);
                    this.Anchor = ViewControlAnchor.TopRight;
                    if (Rules.GetHandedness() == "Left")
                    {
                        this.Anchor = ViewControlAnchor.TopLeft;
                    }
                    this.Offset = OriginalOffset;
                }
                this.bBig = !this.bBig;
                this.UpdateMap();
                this.Parent.InternalLayout();
                return true;
            }
            return false;
        }
        public void UpdateMap()
        {
            // Does nothing until a map exists.
            if (AdventureController.Controller.CurrentMap == null)
            {
                return;
            }

            // The texture is created here if Create has not run yet.
            if (MapTexture == null)
            {
                InitTexture();
            }
            bool bChanged = false;

            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    // Pixels beyond the map's width or height are translucent dark grey; map cells
                    // at index 32 or higher are never drawn.
                    if (x >= AdventureController.Controller.CurrentMap.Width || y >= AdventureController.Controller.CurrentMap.Height)
                    {
                        MapTexture.SetPixel(x, y, new Color(.15f, .15f, .15f, 0.55f));
                    }
                    else if (AdventureController.Controller.CurrentMap.Cells[x, y].bInvalidateMinimap)
                    {
                        // Set only when a flagged cell is redrawn; unflagged cells keep their
                        // previous pixel.
                        bChanged = true;
                        // A visible cell whose Wall is not 255 takes the first matching colour:
                        // shrine green, stairs magenta, hostile red, chest yellow, Wall 0 dark
                        // grey, otherwise white. The player's cell is then overwritten cyan.
                        // Hidden cells and Wall 255 cells are translucent dark grey.
                        if (AdventureController.Controller.CurrentMap.Cells[x, y].IsVisible() && AdventureController.Controller.CurrentMap.Cells[x, y].Wall != 255)
                        {
                            if (AdventureController.Controller.CurrentMap.Cells[x, y].HasActor("Shrine"))
                            {
                                MapTexture.SetPixel(x, y, new Color(0, 1, 0));
                            }
                            else if (AdventureController.Controller.CurrentMap.Cells[x, y].HasStairs())
                            {
                                MapTexture.SetPixel(x, y, new Color(1, 0, 1));
                            }
                            else if (AdventureController.Controller.CurrentMap.Cells[x, y].HasHostile())
                            {
                                MapTexture.SetPixel(x, y, new Color(1, 0, 0));
                            }
                            else if (AdventureController.Controller.CurrentMap.Cells[x, y].HasChest())
                            {
                                MapTexture.SetPixel(x, y, new Color(1, 1, 0));
                            }
                            else if (AdventureController.Controller.CurrentMap.Cells[x, y].Wall == 0)
                            {
                                MapTexture.SetPixel(x, y, new Color(.25f, .25f, .25f));
                            }
                            else
                            {
                                MapTexture.SetPixel(x, y, new Color(1, 1, 1));
                            }
                            if (AdventureController.Controller.Player.CurrentCell == AdventureController.Controller.CurrentMap.Cells[x, y])
                            {
                                MapTexture.SetPixel(x, y, new Color(0, 1, 1));
                            }
                        }
                        else
                        {
                            MapTexture.SetPixel(x, y, new Color(.15f, .15f, .15f, 0.55f));
                        }
                    }
                }
            }
            // Writes to out-of-map pixels alone don't trigger an upload.
            if (bChanged)
            {
                MapTexture.Apply();
            }
        }
    }
}
