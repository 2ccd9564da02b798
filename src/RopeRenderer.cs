using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class RopeRenderer : MonoBehaviour
{

    public int nodesNumber = 10;
    public float distance = 4f;
    public Vector3 direction = Vector3.down;
    public bool updateRope = true;

    Transform[] transforms;
    LineRenderer lineRenderer;
    float currentDistance;
    int currentNodesN;
    Vector3 currentDirection;


    /// <summary>
    /// Rebuilds the rope from nothing each time: old children are destroyed, then nodesNumber nodes
    /// are placed distance apart along direction, starting one step away from this object.
    /// </summary>
    public void Init()
    {
        lineRenderer = GetComponent<LineRenderer>();

        // limpando os objetos criados anteriormente
        for (int i = transform.childCount, j = 0; j < i; j++)
            DestroyImmediate(transform.GetChild(0).gameObject);

        transforms = new Transform[nodesNumber];

        for (int i = 0; i < nodesNumber; i++)
        {

            //criando os nodes da "rope"
            float nodeDistance = distance * (i + 1);
            GameObject node = new GameObject("Node " + i);
            node.transform.position = transform.position +
                                          new Vector3(direction.x * nodeDistance,
                                                      direction.y * nodeDistance,
                                                      direction.z * nodeDistance);

            // ajustando altura do node para nao ficar enterrado no terreno
            var hits = Physics.RaycastAll(node.transform.position + Vector3.up * 500, Vector3.down);
            if(hits!= null)
            {
                for (int z = 0; z < hits.Length; z++)
                {
                    if(hits[z].transform.CompareTag("Terrain"))
                    {
                        node.transform.position = hits[z].point + Vector3.up * 2;
                        break;
                    }
                }
            }

            //gravidade e colisificador
            node.AddComponent<SphereCollider>();
            node.AddComponent<Rigidbody>();

            //configurando 
            transforms[i] = node.transform;
            transforms[i].parent = transform;

            // Each joint links a node to the one before it, so node 0 hangs free and the chain
            // follows it.
            if (i != 0)//o primeiro n precisa dos joints
            {
                var joint = node.AddComponent<CharacterJoint>();
                joint.enableProjection = true;
                joint.connectedBody = transforms[i - 1].GetComponent<Rigidbody>();
            }
        }

        //inicializar as variaveis do update
        currentDirection = direction;
        currentDistance = distance;
        currentNodesN = nodesNumber;
    }

    void Start()
    {
        // Outside play mode the rope builds itself; at runtime Init has to be called from
        // elsewhere before Update can draw it.
        if (!Application.isPlaying)//a nao ser q seja runtime, init automatico na aplicacao do script
        {
            Init();
        }
    }

    void Update()
    {
        //atualiza os pontos do LineRenderer se o valor de nodesNumber é maior que o count de pontos no linerenderer
        if (updateRope && lineRenderer != null)
        {
            // transforms must be set by Init before this runs, since lineRenderer is only assigned
            // there.
            if (lineRenderer.positionCount != transforms.Length)
            {
                lineRenderer.positionCount = transforms.Length;
            }

            for (int i = 0; i < transforms.Length; i++)
            {
                lineRenderer.SetPosition(i, transforms[i].position);
            }
        }

        //verificando se alguma variavel q pode alterar a linha mudou, e caso tenha mudado reinicia a linha
        if (!Application.isPlaying)
        {
            // In the editor any change to count, spacing or direction rebuilds the whole rope
            // through Start.
            if (currentNodesN != nodesNumber || currentDistance != distance || currentDirection != direction)
            {
                Start();
            }
        }
    }

    /// <summary>
    /// Destroys the nodes and this component but leaves the LineRenderer; any error during this is
    /// swallowed.
    /// </summary>
    public void PermanentlyFreezeRope()
    {
        try
        {
            enabled = false;
            for (int i = 0; i < transforms.Length; i++)//destruindo nodes
            {
                Destroy(transforms[i].gameObject);
            }
            Destroy(this);//destruindo essa classe
                          // **** o componente line renderer n será destruido pq possívelmente vão ser usados para dar um efeito visual da ancora caso queiram no futuro
        }
        catch
        {

        }
    }

    /// <summary>
    /// Every scene collider whose tag differs from the given tag stops colliding with every rope
    /// collider; this loops over all pairs, so cost grows with scene size.
    /// </summary>
    public void ignoreCollisionWithAllExceptTag(string tag)//usado pra n collidir o node com o player e atrapalhar a fisica
    {
        var sceneColliders = FindObjectsOfType<Collider>();
        var ropeColliders = transform.GetComponentsInChildren<Collider>();
        for (int i = 0; i < sceneColliders.Length; i++)
        {
            for (int j = 0; j < ropeColliders.Length; j++)
            {
                if (sceneColliders[i].tag != tag)
                {
                    Physics.IgnoreCollision(sceneColliders[i],ropeColliders[j]);
                }
            }
        }
    }
}
