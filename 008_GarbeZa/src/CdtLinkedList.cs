/*
 * Keeps dated quantities in a singly linked list ordered by ascending date, merging entries with
 * equal dates by adding their quantities. Push inserts each node in order and Pop removes the
 * head, so popping in a loop yields the oldest dates first. CActv_dtLinkedList attaches such a
 * list to an activity item and activity id.
 */
using System;

namespace GarbeZa
{
	public class CdtNode
	{
        public DateTime dt;
        public short iQty;

        public CdtNode Next;
    }

	public class CdtLinkedList
	{
        CdtNode _StartNode;



        public void Clear()
        {
            _StartNode = null;
        }

        public void Push(CdtNode Node)
        {
            CdtNode tmpNode;
            CdtNode tmpLastNode = null;

            if(_StartNode == null)
            {
                _StartNode = Node;
            }
            else
            {
                tmpNode = _StartNode;

                // The walk stops at the first node whose date is not earlier than the new one,
                // with tmpLastNode pointing to the node just before it.
                while(tmpNode != null && Node.dt > tmpNode.dt)
                {
                    tmpLastNode = tmpNode;
                    tmpNode = tmpNode.Next;
                }

                if(tmpNode == null)
                {//se inserta al final de la lista
                    tmpLastNode.Next = Node;
                }
                else if(tmpLastNode == null && Node.dt < tmpNode.dt)
                {//se inserta al inicio de la lista
                    Node.Next = tmpNode;
                    _StartNode = Node;
                }
                else if(Node.dt == tmpNode.dt)
                {
                    // Example: with 10:00 (2) and 12:00 (1), pushing 12:00 (4) raises that node to
                    // 5 and discards the pushed node, while pushing 11:00 (3) links it between the
                    // two.
                    tmpNode.iQty += Node.iQty;
                    Node = null;
                }
                else
                {
                    
                    
                    if(tmpLastNode == null)
                    {
                        Node.Next = _StartNode;
                        _StartNode = Node;
                    }
                    else
                    {
                        tmpLastNode.Next = Node;
                        Node.Next = tmpNode;
                    }
                    
                }
            }
        }

        public CdtNode Pop()
        {
            // Returns null on an empty list; the popped node keeps its Next reference.
            CdtNode tmpNode = _StartNode;

            if(_StartNode != null)
            {
                _StartNode = _StartNode.Next;
            }

            return tmpNode;
        }
    }

    public class CActv_dtLinkedList
    {
        public short iActivityItemId;
        public short iActivityId;

        public CdtLinkedList lstLinkedDates;
    }
}
