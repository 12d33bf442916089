/*
 * Provides a read-only DateTime estimation of server time.
 */
using System;
using Rendavio;

namespace WelroLor
{
	public interface IServerTimeProvider
	{
		DateTime ServerTimeEstimation { get; }

	}
}
