# Stand-in for the robot's protocol simulation (the Opentrons protocol API, which is not here): runs the
# protocol file given against a plain API that moves nothing and prints each step in the robot's log
# format: the liquid steps (aspirate, dispense, air gap, mix, blow out, tips) with wells, labware and slots.
import re, sys, types

def volume(v):
    return '%.1f uL' % v

class Location:
    def __init__(self, well):
        self.well = well

class Well(Location):
    def __init__(self, labware, name):
        super().__init__(self)
        self.labware, self.name = labware, name
    def top(self, z=0):
        return Location(self)
    def bottom(self, z=0):
        return Location(self)
    def __str__(self):
        return '%s of %s on %s' % (self.name, self.labware.name, self.labware.slot)

class Labware:
    GRIDS = {1: (1, 1), 6: (2, 3), 12: (3, 4), 24: (4, 6), 48: (6, 8), 96: (8, 12), 384: (16, 24)}
    def __init__(self, name, slot):
        self.name, self.slot = name, str(slot)
        count = int(re.search(r'_(\d+)_', name + '_').group(1)) if re.search(r'_(\d+)_', name + '_') else 1
        self.rows, self.cols = self.GRIDS.get(count, (1, count))
        self._wells = [Well(self, '%s%d' % (chr(65 + i % self.rows), i // self.rows + 1)) for i in range(self.rows * self.cols)]
    def wells(self):
        return self._wells
    def columns(self):
        return [self._wells[c * self.rows:(c + 1) * self.rows] for c in range(self.cols)]

class FlowRate:
    aspirate = dispense = blow_out = 92.86

class Pipette:
    def __init__(self, model, mount, tip_racks):
        self.model, self.mount, self.tip_racks = model, mount, tip_racks or []
        self.max_volume = int(re.search(r'p(\d+)', model).group(1))
        self.min_volume = {10: 1, 20: 1, 50: 5, 300: 20, 1000: 100}.get(self.max_volume, 1)
        self.flow_rate = FlowRate()
        self.location = None
    def _at(self, location):
        self.location = location.well if location is not None else self.location
        return self.location
    def aspirate(self, v, location=None, rate=1.0):
        print('Aspirating %s from %s at %.1f uL/sec' % (volume(v), self._at(location), self.flow_rate.aspirate * rate))
    def dispense(self, v, location=None, rate=1.0):
        print('Dispensing %s into %s at %.1f uL/sec' % (volume(v), self._at(location), self.flow_rate.dispense * rate))
    def air_gap(self, v):
        print('Air gap')
        self.aspirate(v, self.location)
    def mix(self, repetitions, v, location=None, rate=1.0):
        print('Mixing %d times with a volume of %s' % (repetitions, volume(v)))
        for _ in range(repetitions):
            self.aspirate(v, location, rate)
            self.dispense(v, location, rate)
    def move_to(self, location, speed=None, **kwargs):
        print('Moving to %s' % self._at(location))
    def blow_out(self, location=None):
        print('Blowing out at %s' % self._at(location))
    def pick_up_tip(self, location=None):
        print('Picking up tip from %s' % (location or 'the tip rack'))
    def drop_tip(self, location=None):
        print('Dropping tip into %s' % (location or 'the trash'))
    def distribute(self, volumes, source, destinations, new_tip='once', **kwargs):
        # One aspirate (with a disposal volume of the pipette's minimum) serves as many dispenses
        # as the tip holds; what is left is blown out.
        volumes = volumes if isinstance(volumes, list) else [volumes] * len(destinations)
        room = self.max_volume - self.min_volume
        steps = []
        for v, d in zip(volumes, destinations):
            while v > 0:
                steps.append((min(v, room), d))
                v -= room
        while steps:
            batch = []
            while steps and sum(x for x, _ in batch) + steps[0][0] <= room:
                batch.append(steps.pop(0))
            self.aspirate(sum(x for x, _ in batch) + self.min_volume, source)
            for v, d in batch:
                self.dispense(v, d)
            self.blow_out(self.location)
    def consolidate(self, v, sources, destination, new_tip='once', **kwargs):
        for s in sources:
            self.aspirate(v, s)
        self.dispense(v * len(sources), destination)
        if kwargs.get('blow_out'):
            self.blow_out(destination)

class Broker:
    def publish(self, topic, message):
        pass

class ProtocolContext:
    def __init__(self):
        self._broker = Broker()
    def load_labware(self, name, slot, label=None):
        return Labware(name, slot)
    def load_instrument(self, model, mount, tip_racks=None):
        return Pipette(model, mount, tip_racks)
    def comment(self, message):
        print(message)
    def pause(self, message=''):
        print('Pausing robot operation: ' + message)

protocol_api = types.ModuleType('opentrons.protocol_api')
protocol_api.ProtocolContext = ProtocolContext
opentrons = types.ModuleType('opentrons')
opentrons.protocol_api = protocol_api
sys.modules['opentrons'], sys.modules['opentrons.protocol_api'] = opentrons, protocol_api
namespace = {}
exec(compile(open(sys.argv[1]).read(), sys.argv[1], 'exec'), namespace)
namespace['run'](ProtocolContext())
