/*
 * Component holding a private RecordInput reference and no behaviour.
 */
using UnityEngine;

public class AICheckpoint : MonoBehaviour 
{
	private RecordInput recordInput;

}
