/*
 * Serves as the base for moving environmental hazards such as tornados or rolling rocks, which act
 * on monsters that touch them. Awake hooks the PolyNavAgent's navigation events to overridable
 * handlers. moveTo lifts the requested bottom point by half the object's height before handing it
 * to the agent, and remembers the bottom point so resumeMove can restart after a pause. OnTrigger
 * filters out unsuitable monsters and passes the rest to the abstract process.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PolyNav;

public abstract class NatureObject : TriggerableObject
{
	private const bool DEBUG = false;
	public NatureObject.Type type;
	protected List<MonsterSprite> victims = new List<MonsterSprite>();
	protected Vector2 orgTargetPos = Vector2.zero;
	private bool hasMoveTarget = false;
	protected PolyNavAgent _agent;
	protected AdventureScene scene;
	
	protected override void Awake()
	{
		base.Awake();
		_agent = GetComponent<PolyNavAgent>();
		if (_agent != null)
		{
			// These subscriptions route the agent's start, arrival, waypoint and
			// invalid-destination events to the virtual handlers below.
			_agent.OnNavigationStarted += onMove;
			_agent.OnDestinationReached += onArrive;
			_agent.OnNavigationPointReached += onTurning;
			_agent.OnDestinationInvalid += onCantMove;
		}
		MyObject myObject = GetComponent<MyObject>();
		myObject.initSortingOrder();
	}
	
	public void initSortingOrder()
	{
		int sortingOffset = 0;
		base.initSortingOrder(sortingOffset);
	}
	
	public virtual void fadeOut()
	{
		Fade.Out(gameObject, 0.5f, delegate{
			destroySelf();
		});
	}
	
	public virtual void destroySelf(float delay = 0.03f)
	{
		delayProcess(delay, delegate {
			// After the delay, the object is removed from the scene's list before it is destroyed,
			// so the scene no longer tracks a destroyed object.
			scene.removeNatureObject(this);
			StopAllCoroutines();
			Destroy(gameObject);
		});
	}
	
	public virtual void setPosition(Vector2 pos)
	{
		Vector2 size = getSize();
		// The given position is treated as the bottom centre, so the transform is raised by half
		// the height.
		transform.position = pos + new Vector2(0, size.y / 2);
		initSortingOrder();
	}
	
	public virtual void moveRandom(float maxDistance = 0.5f)
	{
		if (isValid)
		{
			Vector2 bottomPos = getCenterBottomPos();
			Vector2 moveDestPos = Vector2.zero;
			// The destination is a random point in a square around the bottom centre. With the
			// default 0.5, each axis varies by up to 0.5 either way.
			float dx = Utils.randomWithin(-maxDistance, maxDistance);
			float dy = Utils.randomWithin(-maxDistance, maxDistance);
			moveDestPos.x = bottomPos.x + dx;
			moveDestPos.y = bottomPos.y + dy;
			
			moveTo(moveDestPos);
		}
	}
	
	public virtual bool moveTo(Vector2 endPos)
	{
		if (isValid)
		{
			PolyNavAgent agent = GetComponent<PolyNavAgent>();
			if (agent != null)
			{
	        	agent.Stop();

				Vector2 size = getSize();
				Vector2 pos = endPos + new Vector2(0, size.y / 2);
				// The target is recorded only when the agent accepts it. On failure, the previous
				// target stays for resumeMove and the method returns false.
				if (agent.SetDestination(pos))
				{
					orgTargetPos = endPos;
					hasMoveTarget = true;
					return true;
				}
			}
		}
		return false;
	}

	protected virtual void onMove()
	{
	}
	
	protected virtual void onArrive()
	{
		if (isValid)
		{
			// Sorting is refreshed on arrival, presumably because order depends on position, which
			// has just changed.
			initSortingOrder();
		}
	}
	
	protected virtual void onTurning(Vector2 pos)
	{
	}
	
	protected virtual void onCantMove()
	{
		logWarning("can't move...");
		stop();
	}

	public virtual void stop()
	{
		if (_agent != null)
		{
			_agent.Stop();
		}
	}
	
	public virtual void resumeMove()
	{
		if (hasMoveTarget)
		{
			moveTo(orgTargetPos);
		}
	}
	
	protected override void OnTrigger(GameObject trigger)
	{
		MonsterSprite ms = trigger.GetComponent<MonsterSprite>();
		// Bosses, monsters that cannot act, and monsters already marked as triggered by nature are
		// ignored.
		if (ms != null && ms.isValid && ms.isActionable && ms.bTriggeredNature == false && ms.dataobj.isBoss == false)
		{
			process(ms);
		}
	}
	
	public abstract void process(MonsterSprite ms);
	
	public virtual void periodCall(float interval)
	{
		initSortingOrder();
	}
	
	public virtual void pause()
	{
		stop();
	}
	
	public virtual void resume()
	{
		resumeMove();
	}
	
	public enum Type
	{
		Unknown = 0,
		Tornado,
		RollingRock,
		BurningFire,
		PoisonPool
	}
}
