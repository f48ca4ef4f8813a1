/*
 * Behaves exactly like InfoTask and adds no members.
 */
using UnityEngine;

public class PhInfoTask: InfoTask {

}
