/*
 * Builds a movement path in the editor from the children of pathRoot and from groups of four
 * Bézier control transforms, draws it as gizmos, writes it as a binary file of sampled points, and
 * reads it back into a PathData that moves a transform along those points. Children are walked in
 * sibling order. A child whose name contains "Curve" stands for a curve sampled from the next four
 * entries of bezierTransforms, and any other child contributes its own position. LoadPathFile must
 * read exactly the byte layout SaveToFile writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// 
/// Editor class to create paths for objects by using transforms as point markers
/// 
/// </summary>
[ExecuteInEditMode]
public class EditorPathMaker : MonoBehaviour
{
    /// <summary>
    /// Parent whose children, in sibling order, are the path markers that are drawn and saved.
    /// </summary>
    Transform pathRoot;
    public bool newVertice;
    public bool addBezierCurve;

    /// <summary>
    /// If set to true, the last vertice will connect to the first
    /// </summary>
    public bool loop;
    /// <summary>
    /// The file will be saved to Resources/Paths. Make sure you have a folder path within Resources or the file won't be saved
    /// </summary>
    [Header("Save Path")]
    public string pathName;

    /// <summary>
    /// Enables saving to file
    /// </summary>
    public bool savePathToFile;
    [Header("Controls")]
    /// <summary>
    /// Auto create marker when calling next
    /// </summary>
    public bool createOnNext = true;
    /// <summary>
    /// Control points are taken four per curve, in the order the "Curve" markers appear among
    /// pathRoot's children.
    /// </summary>
    public List<Transform> bezierTransforms = new List<Transform>();
    void OnDrawGizmos()
    {
        //Bezier
        Gizmos.color = Color.white;

        // Each curve uses four consecutive transforms; leftover transforms past the last full four
        // are not drawn.
        for (int i = 0; i + 3 < bezierTransforms.Count; i += 4)
        {
            //Bezier draw
            Vector3[] drawVector = Bezier.GetDrawVector3s(50f, new Vector3[] { bezierTransforms[i].position, bezierTransforms[i + 1].position, bezierTransforms[i + 2].position, bezierTransforms[i + 3].position });

            // Stepping by two, each pass draws j to j+1 and also j-1 to j, so every neighbouring
            // pair of sampled points is joined.
            for (int j = 0; j < drawVector.Length; j += 2)
            {
                if (j - 1 >= 0)
                    Gizmos.DrawLine(drawVector[j - 1], drawVector[j]);

                Gizmos.DrawLine(drawVector[j], drawVector[j + 1]);
            }
        }

        // pathRoot is never assigned in this class, so it must be set before gizmos draw or
        // this loop throws.
        for (int i = 0; i < pathRoot.childCount; i++)
        {

            // The colour chosen here applies to both the line leaving this marker and its sphere,
            // so "Curve" markers show red.
            if (pathRoot.GetChild(i).name.Contains("Curve"))
                Gizmos.color = Color.red;
            else Gizmos.color = Color.white;


            // The last child draws no outgoing line, and loop adds no closing segment to the
            // gizmos.
            if (i + 1 < pathRoot.childCount)
                Gizmos.DrawLine(pathRoot.GetChild(i).position, pathRoot.GetChild(i + 1).position);

            Gizmos.DrawWireSphere(pathRoot.GetChild(i).position, 10);
        }
    }

    void Start()
    {

    }
    void SaveToFile()
    {

        // j indexes the next unused group of four control transforms.
        int j = 0;
        // Each float is stored as its own 4-byte entry, so the entry count is three times the
        // point count and is written as the header count.
        var destDataBytes = new List<byte[]>();

        for (int i = 0; i < pathRoot.childCount; i++)
        {
            if (pathRoot.GetChild(i).name.Contains("Curve"))
            {
                var list = Bezier.GetDrawVector3s(50f, new Vector3[] { bezierTransforms[j].position, bezierTransforms[j + 1].position, bezierTransforms[j + 2].position, bezierTransforms[j + 3].position });

                for (int k = 0; k < list.Length; k++)
                {
                    destDataBytes.Add(BitConverter.GetBytes(list[k].x));
                    destDataBytes.Add(BitConverter.GetBytes(list[k].y));
                    destDataBytes.Add(BitConverter.GetBytes(list[k].z));
                }

                Debug.Log(pathRoot.GetChild(i).name);
                // A curve marker consumes four children: i += 3 plus the loop's i++ skips them.
                // For children A, Curve1, c2, c3, c4, B: A is written, Curve1 at i=1 emits the
                // curve from bezierTransforms[0..3], then i becomes 5 and B is written.
                i += 3;
                j += 4;
            }
            else
            {
                destDataBytes.Add(BitConverter.GetBytes(pathRoot.GetChild(i).position.x));
                destDataBytes.Add(BitConverter.GetBytes(pathRoot.GetChild(i).position.y));
                destDataBytes.Add(BitConverter.GetBytes(pathRoot.GetChild(i).position.z));
                Debug.Log(pathRoot.GetChild(i).name);
            }
        }

        try
        {
            // FileMode.Create overwrites any existing file of the same name, and only IOException
            // is caught below.
            BinaryWriter writer = new BinaryWriter(new FileStream("Assets/Resources/Paths/" + pathName, FileMode.Create));

            // Layout: a 4-byte int holding the number of floats, one byte for loop, then the
            // floats at 4 bytes each, all in this machine's byte order. Two points give a count of
            // 6 and 4 + 1 + 24 = 29 bytes.
            writer.Write(BitConverter.GetBytes(destDataBytes.Count));
            writer.Write(BitConverter.GetBytes(loop));

            for (int i = 0; i < destDataBytes.Count; i++)
            {
                writer.Write(destDataBytes[i]);
            }

            writer.Close();

            Debug.Log("Saved as " + pathName);
        }
        catch (IOException e)
        {
            Debug.LogError("Failed to save path! - " + e.Message);
        }
    }

    /// <summary>
    /// Loads a path file. Returns a vector 3 position list
    /// </summary>
    /// <param name="fileName">Path file to be loaded</param>
    public static PathData LoadPathFile(string fileName)
    {
        var pathData = new PathData();

        byte[] file = (Resources.Load<TextAsset>("Paths/" + fileName)).bytes;

        int index = 0;


        // The header is read in the order it was written, so index is 5 after the count and the
        // one-byte flag.
        int length = BitConverter.ToInt32(file, index); index += 4;
        pathData.loop = BitConverter.ToBoolean(file, index); index += 1;


        // The count is in floats, so 6 becomes two points, and each pass below reads three
        // consecutive floats.
        pathData.data = new Vector3[length / 3];
        int l = 0;
        for (int i = 0; i < length; i += 3)
        {
            pathData.data[l] = new Vector3(0, 0, 0);
            pathData.data[l].x = BitConverter.ToSingle(file, index); index += 4;
            pathData.data[l].y = BitConverter.ToSingle(file, index); index += 4;
            pathData.data[l].z = BitConverter.ToSingle(file, index); index += 4;
            l++;
        }

        Debug.Log("Sucessfuly loaded " + fileName);

        return pathData;
    }

    public class PathData
    {

        public Vector3[] data;
        public bool loop;
        /// <summary>
        /// Index of the last point the follower reached.
        /// </summary>
        int currentPos;

        public void StartMoving(MonoBehaviour instance, Transform obj, float moveSpeed, float turnSpeed)
        {
            Debug.Log("Call");
            // The coroutine runs on the given MonoBehaviour, so its lifetime follows that
            // component.
            instance.StartCoroutine(PathMove(obj, moveSpeed, turnSpeed, 0));
        }
        public void StartMoving(MonoBehaviour instance, Transform obj, float moveSpeed, float turnSpeed, int startPos)
        {
            Debug.Log("Call");
            instance.StartCoroutine(PathMove(obj, moveSpeed, turnSpeed, startPos));
        }
        public int GetMaxPos()
        {
            return data.Length - 1;
        }
        public int GetCurrentPos()
        {
            return currentPos;
        }
        public void ResumeMovement(Transform obj)
        {

        }
        public void PauseMovement(Transform obj)
        {

        }
        public void StopMovement(Transform obj)
        {

        }
        IEnumerator PathMove(Transform obj, float speed, float turn, int startPos)
        {
            // Starting on data[startPos] means the first pass finds zero distance and only records
            // that point as reached.
            obj.transform.position = data[startPos];
            currentPos = startPos;

            for (int i = startPos; i <= data.Length; i++)
            {
                // Past the last point, loop restarts at index 0 and the walk never ends; otherwise
                // it finishes. With three points, start 1 and no loop, point 2 is reached, then i
                // == 3 breaks.
                if (i == data.Length)
                {
                    if (loop)
                    {
                        i = 0;
                    }
                    else
                        break;
                }

                // The target rotation is fixed at the start of each leg, and Slerp with deltaTime
                // × turn eases toward it while MoveTowards advances speed units per second. A
                // point counts as reached within 0.1 units.
                var rot = Quaternion.LookRotation(data[i] - obj.position);
                var dis = Vector3.Distance(obj.position, data[i]);

                while (dis > 0.1f)
                {
                    obj.position = Vector3.MoveTowards(obj.position, data[i], Time.deltaTime * speed);
                    obj.rotation = Quaternion.Slerp(obj.rotation, rot, Time.deltaTime * turn);
                    dis = Vector3.Distance(obj.position, data[i]);

                    yield return null;
                }
                currentPos = i;
            }

            yield return null;
        }
    }
}
