#!/usr/bin/env bash
# Makes (idempotently) the project's test host for discovery: network namespace mxe5dev joined
# to this host by a veth pair; host side mxe5h 10.77.0.1/24, device side mxe5d 10.77.0.2/24.
# Nothing here touches another interface.
set -e
NS=mxe5dev
ip netns list | grep -qw "$NS" || ip netns add "$NS"
if ! ip link show mxe5h >/dev/null 2>&1; then
  ip link add mxe5h type veth peer name mxe5d netns "$NS"
fi
ip addr replace 10.77.0.1/24 dev mxe5h
ip link set mxe5h up
ip netns exec "$NS" ip link set lo up
ip netns exec "$NS" ip addr replace 10.77.0.2/24 dev mxe5d
ip netns exec "$NS" ip link set mxe5d up
ip netns exec "$NS" ip route replace 224.0.0.0/4 dev mxe5d
