/*
 * Drives one step of a transition read from XML: ParseXmlNode fills its fields from child
 * elements, Init captures the object's start value and links goto targets by tag, and Update is
 * called each frame with a shared timer to ease position, rotation or scale, or to lerp colour,
 * count a number, reparent, or just wait. When a run completes, the node snaps to its target and
 * GotoTargetNode restarts linked nodes through Reset. Loop counters limit how often a goto fires,
 * and ResetLoop restores them. This is how chains and cycles of nodes are built.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class TransitionNode
{
	/// <summary>
	/// Easing for each axis, used by position, rotation and scale; the EaseSRTX/Y/Z elements
	/// replace them by name. Colour and number nodes ignore these and interpolate linearly.
	/// </summary>
	public MathUtils.EaseEquation EaseSRTX = MathUtils.EaseInOutQuad;
	public MathUtils.EaseEquation EaseSRTY = MathUtils.EaseInOutQuad;
	public MathUtils.EaseEquation EaseSRTZ = MathUtils.EaseInOutQuad;

	public string tag;
	/// <summary>
	/// Nodes to jump to on completion, in document order, built from goto and resetLoop elements
	/// and resolved to real nodes by tag in Init.
	/// </summary>
	public List<TargetNode> targetNodes;
	public TRANS_TYPE type;
	/// <summary>
	/// Absolute end value. When offset is non-zero, Init replaces it with start plus offset for
	/// position, rotation, scale and colour.
	/// </summary>
	public Vector4 target;
	public Vector4 offset;
	public float startTime;
	public float duration;
	public bool appScale;
	public bool active;
	public string textFormat;
	/// <summary>
	/// Set when a run completes and cleared by Reset. Together with active, it separates a finished
	/// node from one that has not run yet.
	/// </summary>
	private bool _everActive;

	public bool debug;

	private Vector4 _start;
	private tk2dSprite _sprite;
	private tk2dAnimatedSprite _animSprite;
	private tk2dTextMesh _textSprite;
	private Transform _owner;
	private Transform _targetParent;
	private bool _destroy;
	private string _XMLFile;


	public TransitionNode()
	{
	}

	public void ParseXmlNode( XmlNode xmlNode, string XMLFile )
	{
		switch (xmlNode.Name)
		{
		case "type":
			// Parsed case-insensitively. The target case tests type, so type must come before
			// target for a PARENT node to resolve a parent.
			this.type = (TRANS_TYPE) System.Enum.Parse( typeof(TRANS_TYPE), xmlNode.InnerText, true );
			break;
		case "target":
			if (this.type != TRANS_TYPE.PARENT)
			{
				this.target = MathUtils.ParseVector4( xmlNode.InnerText );
			}
			else
			{
				// The literal text null makes the node detach the object from its parent.
				// GameObject.Find only finds active objects, so the named parent must exist and be
				// active while parsing.
				if (xmlNode.InnerText == "null")
					_targetParent = null;
				else
				{
					GameObject targetParent = GameObject.Find( xmlNode.InnerText );
					_targetParent = targetParent != null ? targetParent.transform : null;
					if (_targetParent == null)
						Utils.LogError( "Target parent not found:" + xmlNode.InnerText + ": " + XMLFile );
				}
			}
			break;
		case "offset":
			this.offset = MathUtils.ParseVector4( xmlNode.InnerText );
			break;
		case "startTime":
			this.startTime = float.Parse( xmlNode.InnerText );
			break;
		case "duration":
			this.duration = float.Parse( xmlNode.InnerText );
			break;
		case "appScale":
			this.appScale = bool.Parse( xmlNode.InnerText );
			break;
		case "goto":
		case "resetLoop":
			// loop holds the remaining repeats and loopCount holds the value ResetLoop restores.
			// Without a loop attribute neither is set here, and GotoTargetNode treats loopCount 0
			// as not looped.
			if (this.targetNodes == null)
				this.targetNodes = new List<TargetNode>();
			TargetNode n = new TargetNode();
			n.tag = xmlNode.InnerText;
			if (xmlNode.Name == "goto")
			{
				XmlNode loop = (xmlNode.Attributes.GetNamedItem( "loop" ));
				if (loop != null)
				{
					n.loop = n.loopCount = int.Parse( loop.Value );
				}
			}
			else
				n.resetLoop = true;
			this.targetNodes.Add( n );
			break;
		case "textFormat":
			this.textFormat = xmlNode.InnerText;
			break;
		case "debug":
			this.debug = bool.Parse( xmlNode.InnerText );
			break;
		case "destroy":
			this._destroy = bool.Parse( xmlNode.InnerText );
			break;
		case "EaseSRTX":
			EaseSRTX = MathUtils.GetEaseEquationByName( xmlNode.InnerText, XMLFile );
			break;
		case "EaseSRTY":
			EaseSRTY = MathUtils.GetEaseEquationByName( xmlNode.InnerText, XMLFile );
			break;
		case "EaseSRTZ":
			EaseSRTZ = MathUtils.GetEaseEquationByName( xmlNode.InnerText, XMLFile );
			break;
		// XmlNode names XML comments #comment, so they are skipped. Any other unknown element only
		// logs and parsing continues.
		case "#comment":
			break;
		default:
			Utils.LogError( "Unsupported transition param:" + xmlNode.Name + ": " + XMLFile );
			break;
		}
	}

	/// <summary>
	/// Must run before Update. It captures the start value and derives target for the node's type;
	/// PARENT and NONE capture nothing. Each target entry is then linked to the first node in nodes
	/// with the same tag. An unmatched tag leaves node null, which GotoTargetNode reports when it
	/// fires.
	/// </summary>
	public void Init( GameObject obj, Transform owner, List<TransitionNode> nodes, string XMLFile )
	{
		_everActive = false;
		this._owner = owner;
		this._XMLFile = XMLFile;
		switch (type)
		{
		case TRANS_TYPE.POSITION:
			InitPosition( obj );
			break;
		case TRANS_TYPE.ROTATION:
			InitRotation( obj );
			break;
		case TRANS_TYPE.SCALE:
			InitScale( obj );
			break;
		case TRANS_TYPE.COLOR:
			InitColor( obj );
			break;
		case TRANS_TYPE.NUMBER:
			InitNumber( obj );
			break;
		default:
			break;
		}
		//==========setup target nodes links = forward referencing
		if (this.targetNodes != null && nodes != null)
			foreach (var targetNode in targetNodes)
				foreach (var node in nodes)
				{
					if (targetNode.tag == node.tag)
					{
						targetNode.node = node;
						break;
					}
				}
	}

	/// <summary>
	/// Copies only type, offset and timing. Tag, target, easing, target links and component
	/// references keep this node's values.
	/// </summary>
	public void Clone( TransitionNode source )
	{
		this.type = source.type;
		this.offset = source.offset;
		this.startTime = source.startTime;
		this.duration = source.duration;
		this.appScale = source.appScale;
	}

	/// <summary>
	/// False both before the first run and while running. It becomes true only after a completed
	/// run.
	/// </summary>
	public bool finished
	{
		get{ return !active && _everActive; }
	}

	private void InitPosition( GameObject obj )
	{
		// Converting the Vector3 to Vector4 sets w to 0.
		_start = obj.transform.localPosition;

		_InitAppScaleParams();
	}

	/// <summary>
	/// Rotation ignores appScale. With a zero offset, the parsed target is used as absolute Euler
	/// angles.
	/// </summary>
	private void InitRotation( GameObject obj )
	{
		_start = obj.transform.eulerAngles;
		if (this.offset != Vector4.zero)
		{
			target = _start + this.offset;
		}
	}

	private void InitScale( GameObject obj )
	{
		_start = obj.transform.localScale;

		_InitAppScaleParams();
	}

	/// <summary>
	/// Offset wins over target. For example, start x 10, offset x 5 and APP_SCALE 2 with appScale
	/// give offset x 10 and target x 20. An absolute target has its x and y scaled instead. When
	/// both are zero, target equals start and nothing moves.
	/// </summary>
	private void _InitAppScaleParams()
	{
		if (this.offset != Vector4.zero)
		{
			if (appScale)
			{
				this.offset.x *= Main.APP_SCALE;
				this.offset.y *= Main.APP_SCALE;
			}

			target = _start + this.offset;
		}
		else if (this.target != Vector4.zero)
		{
			if (appScale)
			{
				this.target.x *= Main.APP_SCALE;
				this.target.y *= Main.APP_SCALE;
			}
		}
		else
		{
			target = _start;
		}
	}
	private void InitColor( GameObject obj )
	{
		// Only the first of tk2dSprite, tk2dAnimatedSprite, tk2dTextMesh present is stored. Reset
		// and UpdateColor check them in the same order.
		_sprite = obj.GetComponent<tk2dSprite>();
		if (_sprite != null)
			_start = _sprite.color;
		else
		{
			_animSprite = obj.GetComponent<tk2dAnimatedSprite>();
			if (_animSprite != null)
				_start = _animSprite.color;
			else
			{
				_textSprite = obj.GetComponent<tk2dTextMesh>();
				if (_textSprite != null)
					_start = _textSprite.color;
				else
				{
					Utils.LogError( "COLOR node:" + tag + " has no valid sprite: " + _XMLFile );
				}
			}
		}
		if (this.offset != Vector4.zero)
		{
			target = _start + this.offset;
		}
	}

	/// <summary>
	/// _start is not set here. Reset reads the displayed text into _start.x, so a run begun by
	/// Reset counts up from the current text.
	/// </summary>
	private void InitNumber( GameObject obj )
	{
		_textSprite = obj.GetComponent<tk2dTextMesh>();
		if (_textSprite == null)
			Utils.LogError( "NUMBER node:" + tag + " has no valid sprite: " + _XMLFile );
	}

	/// <summary>
	/// Called when another node jumps here. The start value is re-read from the object's current
	/// state, so the new run continues from where the object is, and the clock restarts at
	/// newStartTime. target is not recomputed, so an offset-based target keeps its value from Init.
	/// </summary>
	public void Reset( GameObject obj, float newStartTime )
	{
		switch (type)
		{
		case TRANS_TYPE.POSITION:
			_start = obj.transform.localPosition;
			break;
		case TRANS_TYPE.ROTATION:
			_start = obj.transform.eulerAngles;
			break;
		case TRANS_TYPE.SCALE:
			_start = obj.transform.localScale;
			break;
		case TRANS_TYPE.COLOR:
			_start = _sprite != null ? _sprite.color : (_animSprite != null ? _animSprite.color : (_textSprite != null ? _textSprite.color : Color.white));
			break;
		case TRANS_TYPE.NUMBER:
			// NumberStyles.Any with a null provider parses in the current culture. On failure or
			// null text, TryParse writes 0 to _start.x.
			float.TryParse( _textSprite != null ? _textSprite.text : null, System.Globalization.NumberStyles.Any, null, out _start.x );
			break;
		default:
			break;
		}
		startTime = newStartTime;
		_everActive = false;
		if (debug) Utils.LogError( "reset node:" + tag + " startTime:" + startTime.ToString( ".00" ) + ": " + _XMLFile );
	}

	//adjust loop counters
	public void ResetLoop()
	{
		// Refills every goto's remaining count, so a loop-limited cycle can run its full count
		// again.
		if (this.targetNodes != null)
			foreach (var n in targetNodes)
			{
				n.loop = n.loopCount;
				if (debug) Utils.LogError( "reset looped node:" + tag + " loop:" + n.loop + ": " + _XMLFile );
			}
	}

	public void Stop()
	{
		// A negative startTime stops GotoTargetNode from chaining further nodes and keeps a PARENT
		// node waiting.
		startTime = -1;
	}

	/// <summary>
	/// Returns false when the caller can drop this node, meaning it is neither running nor tagged.
	/// </summary>
	public bool Update( GameObject obj, float timer )
	{
		switch (type)
		{
		case TRANS_TYPE.POSITION:
			return UpdatePosition( obj, timer );

		case TRANS_TYPE.ROTATION:
			return UpdateRotation( obj, timer );

		case TRANS_TYPE.SCALE:
			return UpdateScale( obj, timer );

		case TRANS_TYPE.COLOR:
			return UpdateColor( obj, timer );

		case TRANS_TYPE.NUMBER:
			return UpdateNumber( obj, timer );

		case TRANS_TYPE.PARENT:
			return UpdateParent( obj, timer );

		case TRANS_TYPE.NONE:
			return UpdateEmpty( obj, timer );
		default:
			return false;
		}
	}

	private bool UpdatePosition( GameObject obj, float timer )
	{
		// Fraction of the run elapsed; for example, startTime 2, duration 0.5 and timer 2.25 give
		// 0.5. A duration of 0 or less gives 1, so the node snaps at once.
		float timePassed = duration > 0 ? (timer - startTime) / duration : 1;
		if (timePassed < 1f)
		{
			// z is set straight to target.z and is not eased.
			obj.transform.localPosition = new Vector3( EaseSRTX( _start.x, target.x, timePassed ), EaseSRTY( _start.y, target.y, timePassed ), target.z );
			if (debug) Utils.LogWarning( "- update node:" + tag + " position:" + obj.transform.localPosition + " t:" + timePassed.ToString( "0.00" ) + ": " + _XMLFile );
			active = true;
			return true;
		}
		else if (active || !_everActive)
		{
			// Reached once per run, either while the node was running or on its first update of an
			// already elapsed run. GotoTargetNode then sets active false and _everActive true, so
			// this snap is skipped until Reset.
			obj.transform.localPosition = target;
			GotoTargetNode( obj, timer );
		}
		// A completed node survives only if tagged, since only a goto by tag can restart it.
		return _shouldWeKeepThisNode;
	}

	private bool UpdateRotation( GameObject obj, float timer )
	{
		float timePassed = duration > 0 ? (timer - startTime) / duration : 1;
		if (timePassed < 1f)
		{
			// Unlike position and scale, rotation eases z as well.
			obj.transform.eulerAngles = new Vector3( EaseSRTX( _start.x, target.x, timePassed ), EaseSRTY( _start.y, target.y, timePassed ), EaseSRTZ( _start.z, target.z, timePassed ) );
			if (debug) Utils.LogWarning( "- update node:" + tag + " rotation:" + obj.transform.eulerAngles + " t:" + timePassed.ToString( "0.00" ) + ": " + _XMLFile );
			active = true;
			return true;
		}
		else if (active || !_everActive)
		{
			obj.transform.eulerAngles = target;
			GotoTargetNode( obj, timer );
		}
		return _shouldWeKeepThisNode;
	}

	private bool UpdateScale( GameObject obj, float timer )
	{
		float timePassed = duration > 0 ? (timer - startTime) / duration : 1;
		if (timePassed < 1f)
		{
			obj.transform.localScale = new Vector3( EaseSRTX( _start.x, target.x, timePassed ), EaseSRTY( _start.y, target.y, timePassed ), target.z );
			if (debug) Utils.LogWarning( "- update node:" + tag + " scale:" + obj.transform.localScale + " t:" + timePassed.ToString( "0.00" ) + ": " + _XMLFile );
			active = true;
			return true;
		}
		else if (active || !_everActive)
		{
			obj.transform.localScale = target;
			GotoTargetNode( obj, timer );
		}
		return _shouldWeKeepThisNode;
	}

	private bool UpdateColor( GameObject obj, float timer )
	{
		float timePassed = duration > 0 ? (timer - startTime) / duration : 1;
		if (timePassed < 1f)
		{
			// Linear on all four channels, alpha included.
			var anim = Vector4.Lerp( _start, target, timePassed );

			if (_sprite != null)
				_sprite.color = anim;
			else
				if (_animSprite != null)
					_animSprite.color = anim;
				else
					if (_textSprite != null)
					{
						_textSprite.color = anim;
						// A text mesh shows a new colour only after Commit rebuilds it.
						_textSprite.Commit();
					}

			if (debug) Utils.LogWarning( "- update node:" + tag + " color:" + anim + " t:" + timePassed.ToString( "0.00" ) + ": " + _XMLFile );
			active = true;
			return true;
		}
		else
			if (active || !_everActive)
		{
			//snap to end time values
			if (_sprite != null)
				_sprite.color = target;
			else
				if (_animSprite != null)
					_animSprite.color = target;
				else
					if (_textSprite != null)
					{
						_textSprite.color = target;
						_textSprite.Commit();
					}
			GotoTargetNode( obj, timer );
		}
		return _shouldWeKeepThisNode;
	}

	private bool UpdateNumber( GameObject obj, float timer )
	{
		float timePassed = duration > 0 ? (timer - startTime) / duration : 1;
		if (timePassed < 1f)
		{
			// Truncated toward zero; for example, start 0, target 100 and t 0.374 give 37.
			int num = (int) Mathf.Lerp( _start.x, target.x, timePassed );

			// The text changes only when the formatted value differs, which avoids a Commit on
			// every frame.
			if (_textSprite != null && _textSprite.text != num.ToString( textFormat ))
			{
				_textSprite.text = num.ToString( textFormat );
				_textSprite.Commit();
			}
			active = true;
			return true;
		}
		else
			if (active || !_everActive)
		{
			//snap to end time values
			if (_textSprite != null)
			{
				// The final text formats the float target.x, not a truncated int.
				_textSprite.text = target.x.ToString( textFormat );
				_textSprite.Commit();
			}
			GotoTargetNode( obj, timer );
		}
		return _shouldWeKeepThisNode;
	}

	private bool UpdateParent( GameObject obj, float timer )
	{
		// Reparenting takes no time: the node waits until the timer reaches startTime, and after
		// Stop it waits indefinitely.
		if (startTime < 0 || timer < startTime) {
			active = true;
			return true;
		}
		else
			if (active || !_everActive)
		{
			obj.transform.parent = this._targetParent;
			GotoTargetNode( obj, timer );
		}
		return _shouldWeKeepThisNode;
	}

	private bool UpdateEmpty( GameObject obj, float timer )
	{
		// Changes nothing on the object and only delays the goto chain by duration.
		float timePassed = duration > 0 ? (timer - startTime) / duration : 1;
		if (timePassed < 1f)
		{
			active = true;
			return true;
		}
		else
			if (active || !_everActive)
		{
			GotoTargetNode( obj, timer );
		}
		return _shouldWeKeepThisNode;
	}

	private bool isNodeTagged
	{
		// Only an exactly empty tag counts as untagged.
		get{ return tag != string.Empty; }
	}

	private bool _shouldWeKeepThisNode
	{
		get{ return active || isNodeTagged; }
	}

	//if any target nodes left this will reset their start time,
	//so it becomes active again next time update is called.
	//Staying active: for cycles
	private void GotoTargetNode( GameObject obj, float timer )
	{
		// destroy replaces chaining. It destroys the owner, or the animated object when there is
		// no owner, and no target node runs.
		if (_destroy)
		{
			GameObject.Destroy( _owner != null ? _owner.gameObject : obj );
			return;
		}

		active = false;
		_everActive = true;
		// A startTime of -1, set by Stop, suppresses the chain.
		if (this.targetNodes != null && startTime > -1)
		{
			// Scanned in order. For example, with goto A loop 2 and then goto B, the first two
			// completions restart A and stop there; on the third, A is exhausted and skipped, and
			// B restarts.
			foreach (var targetNode in targetNodes)
			{
				//this node has no looping left then go to next node
				if (targetNode.loopCount > 0 && targetNode.loop == 0)
					continue;
				//go to target node
				if (targetNode.node == null)
				{
					Utils.LogError( "target node invalid:" + targetNode.tag + ": " + _XMLFile );
				}
				else
				{
					// A resetLoop entry does not end the scan, so it can refill loops and still
					// let later entries fire.
					if (targetNode.resetLoop)
					{
						if (targetNode.node.debug) Utils.LogError( "reset node:" + targetNode.node.tag + ": " + _XMLFile );
						targetNode.node.ResetLoop();
					}
					else
					{
						if (targetNode.node.debug) Utils.LogError( "goto node:" + targetNode.node.tag + ": " + _XMLFile );
						// The target restarts on this node's object with the current timer as its
						// start time.
						targetNode.node.Reset( obj, timer );
						if (targetNode.loopCount > 0)
						{
							if (targetNode.node.debug) Utils.LogError( "loop node:" + targetNode.node.tag + " count:" + targetNode.loop + ": " + _XMLFile );
							targetNode.loop--;
							// A looped goto ends the scan after firing, while non-looped gotos let
							// every following entry fire too.
							break;
						}
					}
				}
			}
		}
	}
}
