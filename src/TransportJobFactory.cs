/*
 * Builds tasks that carry items to drop tiles, using actions from the injected TaskFactory. The
 * single-item overloads make a go-to followed by a drop. When no target tile is given, the nearest
 * accessible free solid unreserved tile within 30 is used, and null is returned if there is none.
 * The multi-item overload pairs tiles and items by index and chains their legs into one task.
 * Every overload copies the task type and both texts from an original task when one is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class TransportJobFactory {
	[Inject] [NotNull] TileEnumerator tileEnumerator;
	[Inject] [NotNull] TaskFactory taskFactory;

	public Task Create([NotNull] Tile stockpilespot, [NotNull]GameObject item, [CanBeNull] Task originaltask) {
		Task task = taskFactory.Task().Init(new AbstractAction[]{
			taskFactory.Goto().Init(stockpilespot,false,300,0.9f,true),
			taskFactory.Drop().Init(stockpilespot,item,null,false),
		});
		if (originaltask!=null) {
			task.tasktype = originaltask.tasktype;
			task.text1 = originaltask.text1;
			task.text2 = originaltask.text2;	
		}
		return task;
	}

	[CanBeNull]
	public Task Create([NotNull] ActorCC actor, [NotNull] GameObject item, [CanBeNull] Tile targettile = null, [CanBeNull] Task originaltask = null) {
		if (actor==null) {
			throw new ArgumentNullException(nameof(actor));
		}
		if (item==null) {
			throw new ArgumentNullException(nameof(item));
		}

		var stockpilespot = targettile ?? tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(actor, 30);
		if (stockpilespot==null) {
			return null;
		}

		return Create(stockpilespot, item, originaltask);
	}


	public Task Create([NotNull] IEnumerable<Tile> stockpilespots, [NotNull] IEnumerable<GameObject> items, [CanBeNull] Task originaltask=null) {
		if (stockpilespots==null) {
			throw new ArgumentNullException(nameof(stockpilespots));
		}
		if (items==null) {
			throw new ArgumentNullException(nameof(items));
		}

		// Items are paired with tiles by position, so the two counts must match.
		if (stockpilespots.Count() != items.Count()) {
			throw new ArgumentException(stockpilespots.Count() + " != " + items.Count());
		}

		Task task = taskFactory.Task().Init();
		for (int i = 0; i < stockpilespots.Count(); i++) {
			var tileToDropOn = stockpilespots.ElementAt(i);
			var item = items.ElementAt(i);

			if (tileToDropOn==null) {
				throw new NullReferenceException("tileToDropOn");
			}
			if (item==null) {
				throw new NullReferenceException("item");
			}

			// From the second item on, the actor first walks to the tile where that item lies and
			// picks it up. The first leg starts directly with the walk to its drop tile. For two
			// items the order is Goto(t0), Drop(i0), Goto(tile of i1), Pickup(i1), Goto(t1),
			// Drop(i1).
			if (i > 0) {
				var prevTile = TileManager.GetNotNull(item);
				task.Add(taskFactory.Goto().Init(prevTile,false,300,0.9f,false));
				task.Add(taskFactory.Pickup().Init(item));
			}

			task.Add(taskFactory.Goto().Init(tileToDropOn,false,300,0.9f,false));
			task.Add(taskFactory.Drop().Init(tileToDropOn, item,null,false));

			if (originaltask!=null) {
				task.tasktype = originaltask.tasktype;
				task.text1 = originaltask.text1;
				task.text2 = originaltask.text2;	
			}
		}
		return task;
	}
}
