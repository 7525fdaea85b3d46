/*
 * Holds one participant's state: a numeric ID, input device, name, dead and ready flags, and
 * references to its character transform and PlayerController.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Player
{
    public Player(int id, InputDevice controller, bool isDead)
    {
        ID = id;
        Controller = controller;
        IsDead = isDead;
    }
    
    public bool IsDead { get; set; }
    public bool IsReady { get; set; }

    public int ID { get; set; }
    public string Name { get; set; }
    public InputDevice Controller { get; set; }

    public Transform Character { get; set; }

    public PlayerController PlayerController { get; set; }
}
