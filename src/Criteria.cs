/*
 * Gathers fact checks against one shared Context and evaluates them together. Each builder method
 * appends a Query and returns the same Criteria so calls can be chained, and isMet runs the
 * queries in the order they were added.
 */
using UnityEngine;
using System.Collections.Generic;

public class Criteria
{
    private Context blackboard;
    private List<Query> checkList = new List<Query>();
    
    /// <summary>
    /// The blackboard is held by reference, so the queries read its state when isMet runs, not when
    /// they were added.
    /// </summary>
    public Criteria(Context _blackboard)
    {
        blackboard = _blackboard;
    }

    public Context Blackboard {
        get { return blackboard; }
    }

    public Criteria QueryVerified(Query q)
    {
        checkList.Add(q);
        return this;
    }

    public Criteria FactIs(string fact)
    {
        checkList.Add(new FactIs(fact));
        return this;
    }

    public Criteria FactIsNot(string fact)
    {
        checkList.Add(new FactIsNot(fact));
        return this;
    }

    public Criteria FactLessThan(string fact, float threshold)
    {
        checkList.Add(new FactIsLessThan(fact, threshold));
        return this;
    }

    public Criteria FactGreaterThan(string fact, float threshold)
    {
        checkList.Add(new FactIsGreaterThan(fact, threshold));
        return this;
    }

    public Criteria FactWithinRange(string fact, float min, float max)
    {
        checkList.Add(new FactWithinRange(fact, min, max));
        return this;
    }
    
    public Criteria FactIsValue(string fact, float value) {
        checkList.Add(new FactIsValue(fact, value));
        return this;
    }

    public Criteria FactIsValue(string fact, string value) {
        checkList.Add(new FactIsValue(fact, value));
        return this;
    }

    /// <summary>
    /// The loop stops at the first failing query, so later queries are not evaluated. An empty list
    /// counts as met.
    /// </summary>
    public bool isMet()
    {
        foreach(Query q in checkList)
            if(!q.Verify(blackboard))
                return false;

        return true;
    } 
}
