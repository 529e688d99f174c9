/*
 * Drives timed TransitionNode animations on its GameObject, defined by TransitionNode elements in
 * an XML file loaded from the app bundle. Init parses each element into a node, optionally cloning
 * another node by tag. It then initializes every node with the shared list and applies
 * zero-duration nodes at once. Each frame, Update advances a shared timer, updates the nodes whose
 * start time has come, and after the loop removes the nodes whose Update returned false. Other
 * code can add nodes, toggle them by tag, or fast-forward everything with JumpToFinish.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class Transition : MonoBehaviour {
    public string XMLFile;
    public Transform owner;
    private XmlElement xmlElement;
    /// <summary>
    /// Defines how long this script has been active.
    /// </summary>
    private float timer;
    /// <summary>
    /// AddNode always creates destroyNodes together with nodes, so whenever nodes is non-null,
    /// destroyNodes exists too.
    /// </summary>
    private List<TransitionNode> nodes;
    private List<TransitionNode> destroyNodes;
    /// <summary>
    /// Indicates whether <see cref="Transition"/> has already been initialized.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// True while any node is still running. Init sets it, and every Update recomputes it.
    /// </summary>
    private bool _active;

    // Use this for initialization

    private void Start() {
        this.Init();
    }

    public void Init() {
        // Start and outside callers may both call Init. The flag makes the second call do nothing,
        // so nodes are not parsed twice.
        if (this._initialized)
            return ;
        this.timer = 0;
        if (this.XMLFile != string.Empty) {
            this.xmlElement = XML.LoadAppBundleXmlElement(this.XMLFile);
            if (this.xmlElement != null) {
                XmlNodeList transitionNodes = this.xmlElement.GetElementsByTagName("TransitionNode");
                if (transitionNodes.Count > 0) {
                    foreach (XmlNode xmlNode in transitionNodes) {
                        XmlNode tag = xmlNode.Attributes.GetNamedItem("tag");
                        this.ParseXmlTransitionNode(xmlNode.ChildNodes, (tag != null) 
                            ? tag.Value 
                            : string.Empty);
                    }
                }
            }
        }
        // Every node gets the complete list in its Init before any zero-duration node is applied
        // at timer 0.
        if (this.nodes != null) {
            foreach (TransitionNode node in this.nodes) {
                node.Init(this.gameObject, this.owner, this.nodes, this.XMLFile);
            }
            foreach (TransitionNode node in this.nodes) {
                if (node.duration == 0) {
                    node.Update(this.gameObject, this.timer);
                }
            }
        }
        this._active = true;
        this._initialized = true;
    }

/// <summary>
    /// Parses the XML transition node.
    /// </summary>
    /// <param name="nodeList">
    /// Node list.
    /// </param>
    /// <param name="tag">
    /// Tag.
    /// </param>
    private void ParseXmlTransitionNode(XmlNodeList nodeList, string tag) {
        TransitionNode node = this.AddNode(tag);
        // Children other than clone are parsed into the node. A clone child copies the first node
        // in the list whose tag equals the child's text.
        foreach (XmlNode xmlNode in nodeList) {
            if (xmlNode.Name != "clone") {
                node.ParseXmlNode(xmlNode, this.XMLFile);
            } else {
                bool isCloned = false;
                foreach (TransitionNode source in this.nodes) {
                    if (source.tag == xmlNode.InnerText) {
                        node.Clone(source);
                        isCloned = true;
                        break;
                    }
                }
                // An unknown clone tag is only logged, and the node keeps whatever it has parsed
                // so far.
                if (!isCloned) {
                    Utils.LogError("TransitionNode cloning failed: tag name not found:" + xmlNode.InnerText + ": " + this.XMLFile);
                }
            }
        }
    }

    public TransitionNode AddNode(string tag) {
        TransitionNode node = new TransitionNode();
        node.tag = tag;
        if (this.nodes == null) {
            this.nodes = new List<TransitionNode>();
            this.destroyNodes = new List<TransitionNode>();
        }
        this.nodes.Add(node);
        return node;
    }

    /// <summary>
    /// Nodes added after Init need this call. Before initialization it is skipped, because Init
    /// itself initializes every node in the list.
    /// </summary>
    public void CommitNode(TransitionNode node) {
        if (!this._initialized)
            return ;
        node.Init(this.gameObject, this.owner, this.nodes, this.XMLFile);
    }

    /// <summary>
    /// Only the first node with a matching tag is restarted, at the current timer value.
    /// </summary>
    public void ActivateNode(string tag) {
        if (this.nodes != null) {
            foreach (TransitionNode node in this.nodes) {
                if (node.tag == tag) {
                    node.Reset(this.gameObject, this.timer);
                    break;
                }
            }
        }
    }

    public void DeactivateNode(string tag) {
        if (this.nodes != null) {
            foreach (TransitionNode node in this.nodes) {
                if (node.tag == tag) {
                    node.Stop();
                    break;
                }
            }
        }
    }

    public void DeactivateAllNodes() {
        if (this.nodes != null) {
            foreach (TransitionNode node in this.nodes) {
                node.Stop();
            }
        }
    }

    public bool IsNodeActive(string tag) {
        if (this.nodes != null) {
            foreach (TransitionNode node in this.nodes) {
                if (node.tag == tag) {
                    return node.active;
                }
            }
        }
        return false;
    }

    public TransitionNode GetNode(string tag) {
        if (this.nodes != null) {
            foreach (TransitionNode node in this.nodes) {
                if (node.tag == tag) {
                    return node;
                }
            }
        }
        return null;
    }

    public bool SetNodeTarget(string tag, Vector3 pos) {
        TransitionNode node = this.GetNode(tag);
        if (node != null) {
            node.target = pos;
            return true;
        }
        return false;
    }

    private void Update() {
        this._active = false;
        if (this.nodes != null && nodes.Count > 0) {
            this.timer += Time.deltaTime;
            foreach (TransitionNode node in this.nodes) {
                // A negative startTime keeps a node dormant. Otherwise the node runs once the
                // timer reaches its startTime.
                if (node.startTime >= 0 && this.timer >= node.startTime) {
                    bool remove = !node.Update(this.gameObject, this.timer);
                    if (remove) {
                        if (node.debug)
                            Utils.LogError("remove node:" + node.tag + ": " + this.XMLFile);
                        // Removal waits until after the loop, because removing from nodes inside
                        // the foreach would throw.
                        this.destroyNodes.Add(node);
                    }
                    this._active |= (node != null && !node.finished);
                }
            }
            // Empties the deferred list after the loop, so each flagged node is removed exactly
            // once.
            while (this.destroyNodes.Count > 0) {
                this.nodes.Remove(this.destroyNodes[0]);
                this.destroyNodes.RemoveAt(0);
            }
        }
    }

    public bool isActive {
        get {
            return this._active;
        }
    }

    /// <summary>
    /// Each pass adds 10 seconds plus the frame's deltaTime, so a node starting at 25 seconds is
    /// reached on the third pass. The loop stops once no node reports itself unfinished.
    /// </summary>
    public void JumpToFinish() {
        while (this.isActive) {
            this.timer += 10f;
            this.Update();
        }
    }
}
