/*
 * Exposes the user index, name and language held by the panel connection, reading them on each
 * property access instead of copying them at creation. The session's areas are not used, and
 * disposing does nothing.
 */
using System;
using DL500.Api;
using Ace;
using Ace.Ats;
using DL500.Utilities;

namespace DL500.Panel.Connection.Control
{
	internal class UserInfo : IUserInfo
	{
		private readonly PanelConnection panel;

		private UserInfo(PanelConnection panel)
		{
			this.panel = panel;
		}

		int? IUserInfo.Index { get { return panel.UserInfoIndex; } }

		string IUserInfo.Name { get { return panel.UserInfoName; } }

		int? IUserInfo.Language { get { return panel.UserInfoLanguage; } }

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal static IUserInfo Activator(CommandAndControlSession session, int[] areas)
		{
			return new UserInfo(session.Panel);
		}

		protected internal void Dispose(bool explicitDispose)
		{ }
	}
}
