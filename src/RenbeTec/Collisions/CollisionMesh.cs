using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Collisions
{
    public class CollisionMesh
    {
        public Vector3 Basis => _basis;
        public readonly List<Vector3> OriginalVertices = new List<Vector3>();
        public List<CollisionMeshPart> MeshParts = new List<CollisionMeshPart>();
        public List<Vector3> Vertices = new List<Vector3>();
        public List<int> Indices = new List<int>();
        private Vector3 _basis = Vector3.One;

        public CollisionMesh(Dictionary<string, List<Vector3>> tagData, Vector3 basis)
        {
            ExtractTagData(tagData, Vertices, Indices, MeshParts);
	        OriginalVertices.AddRange(Vertices);
            SetBasis(basis);
        }
        public CollisionMesh(Model model, Vector3 basis)
        {
            ExtractModelData(model, Vertices, Indices, MeshParts);
	        OriginalVertices.AddRange(Vertices);
            SetBasis(basis);
        }
        public void SetBasis(Vector3 basis)
        {
            _basis = basis;
            for(int i = 0; i < Vertices.Count; ++i)
            {
	            Vertices[i] = OriginalVertices[i] / _basis;
            }
            foreach (var meshPart in MeshParts)
            {
                foreach (var face in meshPart.Faces)
                {
                    face.ComputeStaticValues();
                }
            }
        }
        private void ExtractTagData(Dictionary<string, List<Vector3>> tagData, List<Vector3> vertices, List<int> indices, List<CollisionMeshPart> meshParts)
        {
            var i = 0;
            foreach (var meshName in tagData.Keys)
            {
                // create a new MeshPart
                var meshPart = new CollisionMeshPart(this, meshName);
                // add the vertices to the vertex list
                vertices.AddRange(tagData[meshName]);
                var start = i;
                for (; i - start < tagData[meshName].Count; i += 3)
                {
                    // create a new face and assign its correct vertices
                    meshPart.Faces.Add(new Face(meshPart, i + 2, i + 1, i));
                    // add its vertex indices to the index list
                    indices.Add(i + 2);
                    indices.Add(i + 1);
                    indices.Add(i + 0);
                }
                // create its boundingSphere for broad phase collision
                meshPart.BoundingSphere = BoundingSphere.CreateFromPoints(tagData[meshName]);
                // create its boundingBox for grouping meshParts together
                meshPart.BoundingBox = BoundingBox.CreateFromPoints(tagData[meshName]);
                // add the meshPart to the collisionMesh
                MeshParts.Add(meshPart);
            }
        }

        private void ExtractModelData(Model model, List<Vector3> vertices, List<int> indices, List<CollisionMeshPart> meshParts)
        {
            // setup a matrix array for loading boneTransforms
            var transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            // cycle through each modelMesh
            foreach (var modelMesh in model.Meshes)
            {
                //store the current vertex count
                var vertexCount = vertices.Count;
                //fetch the ModelMesh's World Matrix
                var world = transforms[modelMesh.ParentBone.Index];
                // define a name for this meshPart
                var name = string.IsNullOrEmpty(modelMesh.Name) ? vertexCount.ToString() : modelMesh.Name;
                // create our meshPart
                var meshPart = new CollisionMeshPart(this, name);
                meshParts.Add(meshPart);
                // Store the verts in each Mesh as we go...
                var meshVerts = new List<Vector3>();
                foreach (var modelMeshPart in modelMesh.MeshParts)
                {
                    // first extract the verts of the meshPart
                    var verts = new Vector3[modelMeshPart.NumVertices];
	                var vertexStride = modelMeshPart.VertexBuffer.VertexDeclaration.VertexStride;
                    modelMeshPart.VertexBuffer.GetData(vertexStride * modelMeshPart.VertexOffset, verts, 0, modelMeshPart.NumVertices, vertexStride);
                    // store the verts of the mesh for bounding sphere creation later
                    meshVerts.AddRange(verts);
                    // transform verts by the mesh's world matrix
	                for (var i = 0; i != verts.Length; i++)
	                {
		                Vector3.Transform(ref verts[i], ref world, out verts[i]);
	                }
					// add them to the collision mesh
					vertexCount = vertices.Count;
					vertices.AddRange(verts);
                    if (modelMeshPart.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                    {
                        throw new Exception("Model uses 32-bit indices, which are not supported.");
                    }
                    var indexElements = new short[modelMeshPart.PrimitiveCount * 3];
                    modelMeshPart.IndexBuffer.GetData(modelMeshPart.StartIndex * 2, indexElements, 0, modelMeshPart.PrimitiveCount * 3);
                    for (var i = 0; i != modelMeshPart.PrimitiveCount; i++)
                    {
                        // add the indices to the mesh
		                indices.Add(indexElements[i * 3 + 2] + vertexCount);
		                indices.Add(indexElements[i * 3 + 1] + vertexCount);
		                indices.Add(indexElements[i * 3] + vertexCount);
                        // create the face from the indices and add it to the mesh
		                meshPart.Faces.Add(new Face(meshPart, indices[indices.Count - 3], indices[indices.Count - 2], indices[indices.Count - 1]));
                    }

                }
                // create the boundingsphere and make sure its not off base due to translations/scalings
                var boundingSphere = modelMesh.BoundingSphere.Transform(world);
                var boundingSphere2 = BoundingSphere.CreateFromPoints(meshVerts);
                boundingSphere2 = boundingSphere2.Transform(world);
                meshPart.BoundingSphere = boundingSphere;
                meshPart.BoundingBox = BoundingBox.CreateFromSphere(meshPart.BoundingSphere);
            }
        }
	}
    public class CollisionMeshPart
    {
        public readonly CollisionMesh CollisionMesh;
        public string Name;
        public BoundingSphere BoundingSphere;
        public BoundingBox BoundingBox;
        public List<Face> Faces = new List<Face>();

        public CollisionMeshPart(CollisionMesh collisionMesh, string name)
		{
            CollisionMesh = collisionMesh;
            Name = name;
		}
    }
}
