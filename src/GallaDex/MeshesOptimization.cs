/*
 * Merges the visible meshes under a parent into one mesh on the parent and deactivates the source
 * objects. Combine first makes sure the parent has a MeshFilter and a MeshRenderer, then collects
 * the filters in the hierarchy, including the parent's own. Each filter that has a mesh and an
 * enabled renderer is baked in with its world matrix. The parent then takes the material of the
 * first such filter.
 */
using UnityEngine;


namespace GallaDex
{
    public class MeshesOptimization : MonoBehaviour
    {

        public MeshesOptimization()
        {

        }

        public void Combine(GameObject parent, Vector3 parentPos)
        {
            MeshFilter parentMeshFilter = null;
            parentMeshFilter = parent.GetComponent<MeshFilter>();

            if (parentMeshFilter == null)
            {
                parentMeshFilter = parent.AddComponent<MeshFilter>();
            }

            MeshRenderer parentMesRenderer = null;
            parentMesRenderer = parent.GetComponent<MeshRenderer>();

            if(parentMesRenderer == null)
            {
                parentMesRenderer = parent.AddComponent<MeshRenderer>();
            }

            MeshFilter[] meshFilters;
            meshFilters = parent.GetComponentsInChildren<MeshFilter>();
            CombineInstance[] combine = new CombineInstance[meshFilters.Length];

            int combinedCount = 0;
            // Holds the index of the first filter with a mesh and an enabled renderer. It is set
            // before the parent check, so it can point at the parent's own filter.
            int defaultMatIndex = -1;

            for (int i = 0; i < meshFilters.Length; i++)
            {
                if (meshFilters[i].sharedMesh == null)
                {
                    continue;
                }

                if(meshFilters[i].GetComponent<Renderer>().enabled == false)
                {
                    continue;
                }

                if(defaultMatIndex == -1)
                {
                    defaultMatIndex = i;
                }

                // The parent's filter is the destination, so it is neither merged into itself nor
                // deactivated.
                if (meshFilters[i].Equals(parentMeshFilter))
                {
                    continue;
                }

                combine[combinedCount].mesh = meshFilters[i].sharedMesh;
                combine[combinedCount++].transform = meshFilters[i].transform.localToWorldMatrix;
                meshFilters[i].gameObject.SetActive(false);
            }

            // Drops the unused trailing slots left by the skipped filters.
            System.Array.Resize(ref combine, combinedCount);
            parentMeshFilter.mesh.CombineMeshes(combine);
            parentMeshFilter.GetComponent<Renderer>().material = meshFilters[defaultMatIndex].GetComponent<Renderer>().material;
            this.transform.localPosition = parentPos;

            Debug.Log("Meshes combine done");
        }

    }

}
