/*
 * An abstract message base that holds an owning mailbox list item; subclasses implement Read and
 * SetHeader.
 */
using UnityEngine;

namespace WelroLor.MessageBox
{
public abstract class BaseMessageBoxMessage : IMessageBoxMessage
{
	public GuildPlayerMailboxListItem Owner {
		get;
		set;
	}

	public abstract void Read();
	public abstract void SetHeader();
}

}
