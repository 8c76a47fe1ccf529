/*
 * Gives SpriteRenderer objects the mouse events of GenericMouseEvent, one per GameObject.
 */
using UnityEngine;

using EduUtils.Events;

[DisallowMultipleComponent]
public class SpriteRendererMouseEvent : GenericMouseEvent<SpriteRenderer>
{

}
