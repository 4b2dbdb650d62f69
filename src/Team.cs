/*
 * Decides whether two objects are friends from their Team components, their team numbers and a
 * relationship matrix held by AIManager. ReportAttack records attacks on the components involved.
 * That record makes FriendUntilAttacked hostile for the victim only.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Welvidex/Systems/Team")]
public class Team : MonoBehaviour
{
    public enum TeamRelationship
    {
        Friend = 0,
        Enemy,
        FriendUntilAttacked
    }

    [Serializable]
    public class TeamDef
    {
#region Fields


        public TeamRelationship[] Relationship; 

#endregion
    }

    public int TeamNumber = 0;

    /// <summary>
    /// Attack records belong to this component, not to every object that shares its team number.
    /// </summary>
    private List<int> TeamsIHaveAttacked = new List<int>();
    private List<int> TeamsThatAttackedMe = new List<int>();

    /// <summary>
    /// Uses the matrix row for this team and the column for the other team when both fit inside it.
    /// Otherwise, or for a value outside the enum, equal team numbers mean friend.
    /// FriendUntilAttacked stays friendly until the other team's number is in this object's
    /// attackers list, so an attacker may still see its victim as a friend.
    /// </summary>
    public bool IsFriend( Team otherTeam )
    {
        if( (AIManager.Instance != null) && (AIManager.Instance.TeamRelationships != null) && (TeamNumber < AIManager.Instance.TeamRelationships.Length) && (otherTeam.TeamNumber < AIManager.Instance.TeamRelationships[TeamNumber].Relationship.Length) )
        {
            TeamRelationship enemyValue = AIManager.Instance.TeamRelationships[TeamNumber].Relationship[otherTeam.TeamNumber];
            switch( enemyValue )
            {
                case TeamRelationship.Enemy:
                    return false;
                case TeamRelationship.Friend:
                    return true;
                case TeamRelationship.FriendUntilAttacked:
                    {
                        return !TeamsThatAttackedMe.Contains(otherTeam.TeamNumber);
                    }
            }
        }

        // All other cases (such as no configured relationship), just set enemyness based on identical team numbers
        return TeamNumber == otherTeam.TeamNumber;
    }

    /// <summary>
    /// If either object lacks a Team component, the two count as friends.
    /// </summary>
    public static bool IsFriend(GameObject obj1, GameObject obj2)
    {
        bool result = true;
        Team team1 = obj1.GetComponent<Team>();
        Team team2 = obj2.GetComponent<Team>();

        if (team1 != null && team2 != null)
        {
            result = team1.IsFriend(team2);
        }

        return result;
    }

    public static bool IsEnemy(GameObject obj1, GameObject obj2)
    {
        return !IsFriend(obj1, obj2);
    }

    public static void ReportAttack(GameObject attacker, GameObject victim)
    {
        if (attacker != null && victim != null)
        {
            Team team1 = attacker.GetComponent<Team>();
            Team team2 = victim.GetComponent<Team>();

            if( (team1 != null) && (team2 != null) )
            {
                // The Contains checks keep each team number listed once.
                if( !team1.TeamsIHaveAttacked.Contains( team2.TeamNumber ) )
                {
                    team1.TeamsIHaveAttacked.Add( team2.TeamNumber );
                }

                if( !team2.TeamsThatAttackedMe.Contains( team1.TeamNumber ) )
                {
                    team2.TeamsThatAttackedMe.Add( team1.TeamNumber );
                }
            }
        }
    }
}
