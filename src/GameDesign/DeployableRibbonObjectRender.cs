/*
 * Builds, and rebuilds every update, a procedural ribbon mesh that follows the node path of a
 * deployable ribbon object. The constructor picks the friendly or enemy material set by comparing
 * the owner's team with the local lead persona's team choice, and passes in the colour-blind mode.
 * It also attaches a MeshRenderer and a MeshFilter that share one Mesh. Update resamples the nodes
 * at a fixed spacing along curved segments and moves each sample into local space. AddVertexData
 * appends six vertices and three strips of triangles per sample, and SetMeshData uploads them as
 * three submeshes. OnDestroy releases the mesh.
 */
namespace GameDesign
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    using Engine;
    using Gameplay;
    using Player;

    public class DeployableRibbonObjectRender
    {
        /// <summary>
        /// Render settings shared by every ribbon that uses this asset: segment spacing, widths,
        /// height, fades, texture tiling, animation and materials.
        /// </summary>
        private DeployableRibbonRender m_asset = null;
        private GameObject m_gameObject;

        /// <summary>
        /// Six vertices, UVs and colours are added per sampled path point, so these three lists
        /// always have the same length.
        /// </summary>
        private List<Vector3> m_vertices;
        private List<Vector2> m_uv;
        private List<Color> m_colors;

        /// <summary>
        /// One index list per submesh. Each sample after the first adds two triangles (six indices)
        /// to every list.
        /// </summary>
        private List<int> m_wallIndices;
        private List<int> m_topIndices;
        private List<int> m_bottomIndices;

        private Mesh m_mesh;
        private MeshRenderer m_meshRenderer;
        private MeshFilter m_meshFilter;

        /// <summary>
        /// Row of the animated texture strip used for this update, taken from the timer before it
        /// advances.
        /// </summary>
        private int m_frame;
        private float m_frameAnimationTimer = 0;
        /// <summary>
        /// Lifetime fade from FadeCurve, multiplied into every vertex alpha.
        /// </summary>
        private float m_globalAlpha = 1;

        private BezierSegment m_bezierSegment;

        public DeployableRibbonObjectRender(GDObject obj, DeployableRibbonRender renderAsset)
        {
            m_asset = renderAsset;
            m_gameObject = obj.gameObject;

            int maxSegments = m_asset.MaxSegmentCount;
            // Path points are one more than segments. For example, MaxSegmentCount 10 gives 11
            // points and room for 66 vertices.
            int maxNodes = maxSegments + 1;
            m_vertices = new List<Vector3>(maxNodes * 2 * 3);
            m_uv = new List<Vector2>(maxNodes * 2 * 3);
            m_colors = new List<Color>(maxNodes * 2 * 3);

            m_wallIndices = new List<int>(maxSegments * 6);
            m_topIndices = new List<int>(maxSegments * 6);
            m_bottomIndices = new List<int>(maxSegments * 6);

            m_mesh = new Mesh();

            // Without persona, lobby or options data, the local team defaults to TeamB and
            // colour-blind mode stays disabled.
            Gameplay.TeamManager.TeamID team = Gameplay.TeamManager.TeamID.TeamB; // Assume local is B.
            Player.DAOPlayerOptions.EColourBlindMode colourBlindMode = Player.DAOPlayerOptions.EColourBlindMode.Disabled;
            if ( Player.PersonaManager.Instance() != null )
            {
                Player.Persona leadPersona = Player.PersonaManager.Instance().LocalLeadPersona;
                if ( leadPersona != null )
                {
                    Player.DAOLobby daoLobby = leadPersona.GetDAO<Player.DAOLobby>();
                    if ( daoLobby != null )
                    {
                        team = daoLobby.TeamChoice;
                    }

                    Player.DAOPlayerOptions daoOptions = leadPersona.GetDAO<Player.DAOPlayerOptions>();
                    if ( daoOptions != null )
                    {
                        colourBlindMode = daoOptions.ColourBlindMode;
                    }
                }
            }

            Material wallMat;
            Material topMat;
            Material bottomMat;
            // A missing owner or missing team counts as enemy, as does any team other than the
            // local one.
            if ( obj.Context.Owner != null &&
                obj.Context.Owner.Team != null &&
                obj.Context.Owner.Team.ID == team )
            {
                wallMat = m_asset.WallMaterialFriendly.GetMaterial( colourBlindMode );
                topMat = m_asset.TopMaterialFriendly.GetMaterial( colourBlindMode );
                bottomMat = m_asset.BottomMaterialFriendly.GetMaterial( colourBlindMode );
            }
            else
            {
                wallMat = m_asset.WallMaterialEnemy.GetMaterial( colourBlindMode );
                topMat = m_asset.TopMaterialEnemy.GetMaterial( colourBlindMode );
                bottomMat = m_asset.BottomMaterialEnemy.GetMaterial( colourBlindMode );
            }

            m_meshRenderer = obj.gameObject.AddComponent<MeshRenderer>();

            // Bottom, Wall, Top for submesh order
            m_meshRenderer.sharedMaterials = new Material[] { bottomMat, wallMat, topMat };

            m_meshFilter = obj.gameObject.AddComponent<MeshFilter>();
            m_meshFilter.sharedMesh = m_mesh;

            m_bezierSegment = new BezierSegment();
        }

        public void OnDestroy()
        {
            // The mesh was created with new Mesh rather than owned by the game object, so it is
            // destroyed explicitly here.
            UnityEngine.Object.DestroyImmediate( m_mesh );
        }

        public void Update(GDDeployableRibbonObject obj)
        {
            m_globalAlpha = m_asset.FadeCurve.Evaluate( 1.0f - obj.LifeTween );

            // Frame comes from the timer before it advances. With a duration of 1 s, 4 frames and
            // a timer of 0.6, frameTime is 0.6 and the frame is 2. The modulo maps a timer exactly
            // equal to the duration (4) back to 0.
            float frameTime = m_frameAnimationTimer / m_asset.AnimationDuration;
            int frameCount = m_asset.AnimationFrames;
            m_frame = (int)( frameTime * frameCount );
            m_frame = m_frame % frameCount;
            m_frameAnimationTimer += UnityEngine.Time.deltaTime;
            // The timer resets to zero rather than subtracting the duration, so time past the end
            // of a loop is dropped.
            if ( m_frameAnimationTimer > m_asset.AnimationDuration )
            {
                m_frameAnimationTimer = 0.0f;
            }

            List<GDDeployableRibbonObject.Node> nodes = obj.Nodes;
            int nodeCount = nodes.Count;
            // Node distances are taken as cumulative and ascending, so the last node gives the
            // total length. GetPoint reads nodes[1], so at least two nodes are needed.
            float ribbonLength = nodes[nodeCount - 1].Distance;

            // This should capture the last shorter ribbon segment.
            int segmentCount = (int)( ribbonLength / m_asset.SegmentLength ) + 1;
            // Example: length 7.5 and SegmentLength 2 give 3 + 1 = 4 segments and 5 samples at 0,
            // 2, 4, 6 and 8. The sample at 8 is pulled back to the last node by the walk below.
            // Long ribbons are cut off at MaxSegmentCount segments.
            segmentCount = Math.Min( segmentCount, m_asset.MaxSegmentCount );
            int pathPointCount = segmentCount + 1;

            // walk along the path at the configured length
            int segmentIndexA = 0;
            // A and B bracket the node span that holds the current sample. Sample distances only
            // grow, so the span only moves forward.
            int segmentIndexB = 1;
            ClearArrays();

            // The curve is seeded with span start, span end, the point before and the point after.
            // Index -1 is extrapolated by GetPoint.
            m_bezierSegment.SetCatmullPoints(
                GetPoint( nodes, 0 ),
                GetPoint( nodes, 1 ),
                GetPoint( nodes, -1 ),
                GetPoint( nodes, 2 ) );

            for ( int i = 0; i < pathPointCount; i++ )
            {
                float desiredDistance = i * m_asset.SegmentLength;

                // Update which segment we're on
                float segmentStartDistance = nodes[segmentIndexA].Distance;
                float segmentEndDistance = nodes[segmentIndexB].Distance;
                // One sample can skip several short node spans, and the curve is re-seeded with
                // the neighbours at each step.
                while ( desiredDistance > segmentEndDistance )
                {
                    segmentIndexA = segmentIndexB;
                    segmentIndexB++;
                    if ( segmentIndexB >= nodeCount )
                    {
                        segmentIndexB = nodeCount - 1;
                        // On break, A is the last node and the start and end distances still
                        // describe the previous span. The tween becomes 1 and the sample lands on
                        // the final node.
                        desiredDistance = segmentEndDistance; // Prevent an over-extended end node.
                        break;
                    }

                    segmentStartDistance = nodes[segmentIndexA].Distance;
                    segmentEndDistance = nodes[segmentIndexB].Distance;
                    m_bezierSegment.SetCatmullPoints(
                       GetPoint( nodes, segmentIndexA ),
                       GetPoint( nodes, segmentIndexB ),
                       GetPoint( nodes, segmentIndexA - 1 ),
                       GetPoint( nodes, segmentIndexB + 1 ) );
                }

                float segmentLength = segmentEndDistance - segmentStartDistance;

                float segmentTween;

                // Coincident node distances give a zero-length span, and tween 0 avoids dividing
                // by zero.
                if ( segmentLength > 0.0f )
                {
                    float deltaDistance = desiredDistance - segmentStartDistance;
                    segmentTween = deltaDistance / segmentLength;
                }
                else
                {
                    segmentTween = 0.0f;
                }

                // The linear distance fraction within the span is passed straight in as the curve
                // parameter.
                Vector3 position = m_bezierSegment.GetPosition( segmentTween );
                Vector3 normal = Vector3.Slerp( nodes[segmentIndexA].Normal, nodes[segmentIndexB].Normal, segmentTween );
                Vector3 tangent = m_bezierSegment.GetVelocity( segmentTween );

                // The MeshFilter draws through this object's transform, so world-space samples are
                // converted to local space.
                position = m_gameObject.transform.InverseTransformPoint( position );
                normal = m_gameObject.transform.InverseTransformDirection( normal );
                tangent = m_gameObject.transform.InverseTransformDirection( tangent );

                AddVertexData( i, pathPointCount, desiredDistance, ribbonLength, ref position, ref normal, ref tangent );
            }
            SetMeshData();
        }

        /// <summary>
        /// Indices before the first node or past the last one are mirrored across the end node. For
        /// example, p0=(0,0,0) and p1=(1,0,0) give (-1,0,0) for index -1.
        /// </summary>
        private Vector3 GetPoint(List<GDDeployableRibbonObject.Node> nodes, int index)
        {
            if ( index < 0 )
            {
                return ( 2.0f * nodes[0].Point ) - nodes[1].Point;
            }

            if ( index >= nodes.Count )
            {
                return ( 2.0f * nodes[nodes.Count - 1].Point ) - nodes[nodes.Count - 2].Point;
            }

            return nodes[index].Point;
        }

        /// <summary>
        /// Runs every update. Clear keeps each list's capacity, so resampling does not reallocate.
        /// </summary>
        private void ClearArrays()
        {
            m_vertices.Clear();
            m_uv.Clear();
            m_colors.Clear();
            m_wallIndices.Clear();
            m_topIndices.Clear();
            m_bottomIndices.Clear();
        }

        /// <summary>
        /// The cross-section is a flat bottom strip of BottomWidth, a vertical wall from the base
        /// centre up to Height, and a flat top strip of TopWidth at that height. Each strip joins
        /// this sample to the previous one.
        /// </summary>
        private void AddVertexData(
            int index,
            int nbPoints,
            float distance,
            float length,
            ref Vector3 position,
            ref Vector3 normal,
            ref Vector3 tangent)
        {
            // Note: normal and right are reversed so that our winding order is correct
            var right = Vector3.Cross( normal, tangent ).normalized;

            // Vertices
            var halfWidth = right * m_asset.BottomWidth * 0.5f;
            var pointB = position + normal * m_asset.Height;

            // 0 a1   e1 1
            // i3 j2  k2 l3
            // |======|======|
            // c3  2  m2    4
            // |======|======|
            // f3 g2  h2 n3
            // 5 b1   d1 6
            m_vertices.Add( position + halfWidth );
            m_vertices.Add( position - halfWidth );
            m_vertices.Add( pointB );
            m_vertices.Add( position );
            m_vertices.Add( pointB + right * m_asset.TopWidth * 0.5f );
            m_vertices.Add( pointB - right * m_asset.TopWidth * 0.5f );

            if ( index > 0 )
            {
                // ofs is where the previous sample's six vertices start, and this sample's start
                // at ofs + 6. For index 3, the previous vertices are 12–17 and the current ones
                // 18–23.
                var ofs = ( index - 1 ) * 6;
                // Bottom Strip
                m_bottomIndices.Add( ofs + 0 ); // a1
                m_bottomIndices.Add( ofs + 1 ); // b1
                m_bottomIndices.Add( ofs + 6 ); // c3

                m_bottomIndices.Add( ofs + 6 ); // c3
                m_bottomIndices.Add( ofs + 1 ); // b1
                m_bottomIndices.Add( ofs + 7 ); // d1

                // Wall Strip
                m_wallIndices.Add( ofs + 2 ); // e1
                m_wallIndices.Add( ofs + 3 ); // f3
                m_wallIndices.Add( ofs + 8 ); // g2

                m_wallIndices.Add( ofs + 8 ); // g2
                m_wallIndices.Add( ofs + 3 ); // f3
                m_wallIndices.Add( ofs + 9 ); // h2

                // Top Strip
                m_topIndices.Add( ofs + 4 ); // i3
                m_topIndices.Add( ofs + 5 ); // j2
                m_topIndices.Add( ofs + 10 ); // k2

                m_topIndices.Add( ofs + 10 ); // k2
                m_topIndices.Add( ofs + 5 ); // j2
                m_topIndices.Add( ofs + 11 ); // l3
            }

            // Alpha
            float alpha = m_globalAlpha;
            // Back fade covers the start of the ribbon and front fade covers its end. On a short
            // ribbon both can apply and multiply. A fade length of zero never passes its test, so
            // it never divides.
            if ( distance < m_asset.BackFadeLength )
            {
                float tween = distance / m_asset.BackFadeLength;
                alpha *= m_asset.BackFadeCurve.Evaluate( tween );
            }
            if ( distance > ( length - m_asset.FrontFadeLength ) )
            {
                // Example: length 10, FrontFadeLength 2 and distance 9 give a tween of 1 − 0.5 =
                // 0.5.
                float tween = 1.0f - ( ( length - distance ) / m_asset.FrontFadeLength );
                alpha *= m_asset.FrontFadeCurve.Evaluate( tween );
            }

            Color color = new Color( 1.0f, 1.0f, 1.0f, alpha );
            m_colors.Add( color );
            m_colors.Add( color );
            m_colors.Add( color );
            m_colors.Add( color );
            m_colors.Add( color );
            m_colors.Add( color );

            // Texture
            float u = distance / m_asset.TileLength;
            float vMin, vMax;
            CalculateFrameV( m_frame, out vMin, out vMax );

            // Each strip's two edge vertices alternate vMax and vMin, so every strip spans one
            // full frame row across its width.
            m_uv.Add( new Vector2( u, vMax ) );
            m_uv.Add( new Vector2( u, vMin ) );
            m_uv.Add( new Vector2( u, vMax ) );
            m_uv.Add( new Vector2( u, vMin ) );
            m_uv.Add( new Vector2( u, vMax ) );
            m_uv.Add( new Vector2( u, vMin ) );
        }

        void SetMeshData()
        {
            // Clearing first stops the old triangles from pointing past the end of a shorter
            // vertex list when the sample count drops.
            m_mesh.Clear();
            m_mesh.subMeshCount = 3;
            m_mesh.SetVertices( m_vertices );

            // NOTE: we have to construct the indices programmatically because of backface culling.
            // Ideally it'd be good to keep everything in a single submesh,
            // But the closest angle we can get back face culling is to have a submesh per material instead.
            m_mesh.SetTriangles( m_bottomIndices, 0 );
            m_mesh.SetTriangles( m_wallIndices, 1 );
            m_mesh.SetTriangles( m_topIndices, 2 );

            m_mesh.SetUVs( 0, m_uv );
            m_mesh.SetColors( m_colors );

            // Bounds are recomputed so culling uses the ribbon's new extent.
            m_mesh.RecalculateBounds();
        }

        public void CalculateFrameV( int frame, out float vMin, out float vMax )
        {
            // Frame 0 maps to the top row. With 4 frames, frame 0 gives r_frame 3, step 0.25 and V
            // from 0.75 to 1.0.
            int r_frame = m_asset.AnimationFrames - frame - 1;

            float step = 1.0f / m_asset.AnimationFrames;

            vMin = r_frame * step;
            vMax = vMin + step;
        }
    }
}
